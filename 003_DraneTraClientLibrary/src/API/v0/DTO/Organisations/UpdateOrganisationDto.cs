using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Organisations
{
    /// <summary>
    ///     Transport object containing the data to be updated for a organisation.
    /// </summary>
    public class UpdateOrganisationDto
    {
        /// <summary>
        ///     Name of the organisation.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Color highlighting the content of the organisation.
        ///     This is the lighter variant of the highlight color.
        /// </summary>
        public string HighlightColorLighter { get; set; }

        /// <summary>
        ///     Color highlighting the content of the organisation.
        ///     This is the light variant of the highlight color.
        /// </summary>
        public string HighlightColorLight { get; set; }

        /// <summary>
        ///     Color highlighting the content of the organisation.
        ///     This is the base highlight color.
        /// </summary>
        public string HighlightColorBase { get; set; }

        /// <summary>
        ///     Color highlighting the content of the organisation.
        ///     This is the dark variant of the highlight color.
        /// </summary>
        public string HighlightColorDark { get; set; }

        /// <summary>
        ///     Color highlighting the content of the organisation.
        ///     This is the darker variant of the highlight color.
        /// </summary>
        public string HighlightColorDarker { get; set; }

        /// <summary>
        ///     Full name of the organisation.
        /// </summary>
        public string OrganisationFullName { get; set; }

        /// <summary>
        ///     Address of the organisation.
        /// </summary>
        public string OrganisationAddress { get; set; }

        /// <summary>
        ///     Email address of the organisation.
        /// </summary>
        public string OrganisationEmail { get; set; }

        /// <summary>
        ///     Website address of the organisation.
        /// </summary>
        public string OrganisationWebsite { get; set; }

        /// <summary>
        ///     Binary data of the logo for the organisation.
        /// </summary>
        public byte[] LogoData { get; set; }

        /// <summary>
        ///     Binary data of the additional logos for the organisation.
        /// </summary>
        public List<byte[]> AdditionalLogosData { get; set; } = new List<byte[]>();
    }
}
