namespace DraneTra.ClientLibrary.API.v0.DTO.Authentication
{
    /// <summary>
    /// Transport object holding the tokens issued at sign-in. AccessLevel tells what the token
    /// allows, e.g. "reset_password" when the user has to set a new password first.
    /// </summary>
    public class AuthenticationTokenDto : RefreshTokenDto
    {
        public string AccessLevel { get; set; }
    }
}
