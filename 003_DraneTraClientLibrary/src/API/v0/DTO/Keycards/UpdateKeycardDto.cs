namespace DraneTra.ClientLibrary.API.v0.DTO.Keycards
{
    /// <summary>
    ///     Transport object containing the data to be updated for keycard.
    /// </summary>
    public class UpdateKeycardDto
    {
        /// <summary>
        ///     Name of the keycard.
        /// </summary>
        public string Name { get; set; }
    }
}
