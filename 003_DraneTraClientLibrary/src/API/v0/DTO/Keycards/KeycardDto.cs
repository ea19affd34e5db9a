using Newtonsoft.Json;

namespace DraneTra.ClientLibrary.API.v0.DTO.Keycards
{
    /// <summary>
    ///     Transport object describing an keycard.
    /// </summary>
    public class KeycardDto : ChangeTrackingDto
    {
        /// <summary>
        ///     Id of the keycard.
        /// </summary>
        public int KeycardId { get; set; }

        /// <summary>
        ///     Name of the keycard.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     User associated with the keycard.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UserDto User { get; set; }

        /// <summary>
        ///     Organisation associated with the keycard.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OrganisationDto Organisation { get; set; }

        /// <summary>
        ///     User DTO.
        /// </summary>
        public class UserDto
        {
            /// <summary>
            ///     Id of the user.
            /// </summary>
            public int UserId { get; set; }

            /// <summary>
            ///     Email of the user.
            /// </summary>
            public string Email { get; set; }

            /// <summary>
            ///     First name of the user.
            /// </summary>
            public string FirstName { get; set; }

            /// <summary>
            ///     Last name of the user.
            /// </summary>
            public string LastName { get; set; }
        }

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
