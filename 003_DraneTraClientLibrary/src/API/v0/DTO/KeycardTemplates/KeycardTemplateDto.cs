using Newtonsoft.Json;

namespace DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates
{
    /// <summary>
    ///     Transport object describing a keycard template.
    /// </summary>
    public class KeycardTemplateDto : ChangeTrackingDto
    {
        /// <summary>
        ///     Id of the keycard template.
        /// </summary>
        public int KeycardTemplateId { get; set; }

        /// <summary>
        ///     Name of the keycard template.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Organisation associated with the keycard template.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OrganisationDto Organisation { get; set; }

        /// <summary>
        ///     Organisation DTO.
        /// </summary>
        public class OrganisationDto
        {
            /// <summary>
            ///     Id of the organisation.
            /// </summary>
            public int OrganisationId { get; set; }

            /// <summary>
            ///     Name of the organisation.
            /// </summary>
            public string Name { get; set; }
        }
    }
}
