using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    /// <summary>
    /// Credentials for requesting tokens. DeviceId ties the refresh token to one device, and the
    /// same identifier appears in RevokeTokenDto. OrganisationGuid is nullable and may be left out.
    /// </summary>
    public class RequestTokenDto
    {
        /// <summary>
        ///     Email or user name of the user the token is requested for.
        /// </summary>
        public string UserNameOrEmail { get; set; }

        /// <summary>
        ///     Password of the user the token is requested for.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Identifier of the device the token refresh token is requested for.
        /// </summary>
        public byte[] DeviceId { get; set; }

        /// <summary>
        ///     Identifier of the organisation in which context the token and so authentication should be made.
        /// </summary>
        public Guid? OrganisationGuid { get; set; }
    }
}
