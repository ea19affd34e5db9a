namespace DraneTra.ClientLibrary.API.v0.DTO.AccessRights
{
    /// <summary>
    /// Transport object for a new access right of one user on one lock barrel.
    /// </summary>
    public class AddAccessRightDto : UpdateAccessRightDto
    {
        public int UserId { get; set; }
        public int LockBarrelId { get; set; }
    }
}
