/*
 * Payload for ForgotPasswordAsync; the organisation GUID is nullable, so it may be left unset.
 */
using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    public class ForgotPasswordDto
    {
        public string Email { get; set; }

        public Guid? OrganisationGuid { get; set; }
    }
}
