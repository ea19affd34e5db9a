namespace DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates
{
    /// <summary>
    ///     Transport object containing the data to be updated for keycard template.
    /// </summary>
    public class UpdateKeycardTemplateDto
    {
        /// <summary>
        ///     Name of the keycard template.
        /// </summary>
        public string Name { get; set; }
    }
}
