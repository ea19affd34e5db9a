namespace DraneTra.ClientLibrary.API.v0.DTO.Keycards
{
    /// <summary>
    ///     Transport object containing the minimal data required to add a new keycard.
    /// </summary>
    public class AddKeycardDto
    {
        /// <summary>
        ///     Id of the user the new keycard is associtated with.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        ///     Name of the new keycard.
        /// </summary>
        public string Name { get; set; }
    }
}
