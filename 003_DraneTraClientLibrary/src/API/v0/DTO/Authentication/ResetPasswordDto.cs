/*
 * Payload for ResetPasswordAsync, pairing a temporary password with the new password.
 */
namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    public class ResetPasswordDto
    {
        public string TempPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
