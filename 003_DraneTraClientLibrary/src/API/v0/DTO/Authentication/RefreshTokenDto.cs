/*
 * Payload for RefreshAccessTokenAsync, sending the access token together with its refresh token.
 */
namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    public class RefreshTokenDto
    {
        public string Token { get; set; }

        public string RefreshToken { get; set; }
    }
}
