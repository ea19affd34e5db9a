/*
 * Holds a refresh token and a device identifier given as raw bytes.
 */
namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    public class RevokeTokenDto
    {
        public byte[] DeviceId { get; set; }

        public string RefreshToken { get; set; }
    }
}
