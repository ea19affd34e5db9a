/*
 * Carries an organisation invite as plain properties mapped to JSON. Newtonsoft.Json reads and
 * writes each property under the camelCase name in its JsonProperty attribute, so those names, not
 * the C# names, must match the payload. The class has no logic or validation, and any property
 * missing from the JSON keeps its default value.
 */
using System;
using Newtonsoft.Json;

namespace SyveNo.Data
{
    public class OrganisationInviteData
    {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        #region Org Settings

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("apiUrl")]
        public string ApiUrl { get; set; }

        [JsonProperty("apiRev")]
        public string ApiRev { get; set; }

        [JsonProperty("hubsUrl")]
        public string HubsUrl { get; set; }

        /// <summary>
        /// The five highlight shades, from lighter to darker, are plain strings with no format
        /// check.
        /// </summary>
        [JsonProperty("highlightColorLighter")]
        public string HighlightColorLighter { get; set; }

        [JsonProperty("highlightColorLight")]
        public string HighlightColorLight { get; set; }

        [JsonProperty("highlightColorBase")]
        public string HighlightColorBase { get; set; }

        [JsonProperty("highlightColorDark")]
        public string HighlightColorDark { get; set; }

        [JsonProperty("highlightColorDarker")]
        public string HighlightColorDarker { get; set; }

        [JsonProperty("organisationName")]
        public string OrganisationName { get; set; }

        [JsonProperty("organisationAddress")]
        public string OrganisationAddress { get; set; }

        [JsonProperty("organisationEmail")]
        public string OrganisationEmail { get; set; }

        [JsonProperty("organisationWebsite")]
        public string OrganisationWebsite { get; set; }

        #endregion
    }
}
