using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
    /// <summary>
    /// Token and password operations.
    /// </summary>
    public interface IAuthenticationApi
    {
        /// <summary>
        /// Clears all authentication tokens.
        /// </summary>
        void ClearTokens();

        /// <summary>
        /// Requests a new jwt tokens from the api's authentication service.
        /// </summary>
        /// <param name="dto">Data containing the information of the user used to authenticate the request.</param>
        /// <returns>Returns the request result indicating the operation status and, if any, the data retrieved from the server.</returns>
        Task<ApiRequestResult<AuthenticationTokenDto>> RequestTokenAsync(
            RequestTokenDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Refreshes an expired jwt access token.
        /// </summary>
        /// <param name="dto">Data containing the information of the refresh token</param>
        /// <returns>Returns the request result indicating the operation status and, if any, the data retrieved from the server.</returns>
        Task<ApiRequestResult> RefreshAccessTokenAsync(
            RefreshTokenDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Requests a password reset for the email in the DTO.
        /// </summary>
        Task<ApiRequestResult> ForgotPasswordAsync(
            ForgotPasswordDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Sets a new password after checking the temporary password.
        /// </summary>
        Task<ApiRequestResult> ResetPasswordAsync(
            ResetPasswordDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Changes the password after checking the current one.
        /// </summary>
        Task<ApiRequestResult> ChangePasswordAsync(
            ChangePasswordDto dto,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
