/*
 * Payload for ChangePasswordAsync, pairing the current password with the new one.
 */
namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    public class ChangePasswordDto
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
