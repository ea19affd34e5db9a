namespace DraneTra.ClientLibrary.API.v0.DTO.AccessRights
{
    /// <summary>
    /// One access right for one user on one lock barrel, sent inside AddAccessRightsDto.
    /// </summary>
    public class AddAccessRightInfoDto : AddAccessRightDto
    {
    }
}
