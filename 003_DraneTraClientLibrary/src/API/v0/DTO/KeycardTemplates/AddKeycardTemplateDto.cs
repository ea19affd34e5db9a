namespace DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates
{
    /// <summary>
    ///     Transport object containing the minimal data required to add a new keycard template.
    /// </summary>
    public class AddKeycardTemplateDto
    {
        /// <summary>
        ///     Name of the new keycard template.
        /// </summary>
        public string Name { get; set; }
    }
}
