/*
 * Wraps the version 0.1 authentication endpoints: requesting and refreshing tokens, clearing them,
 * and the forgot, reset and change password flows. Token request and refresh both read an
 * AuthenticationTokenDto from a successful response and pass its token and refresh token to the
 * communication service through SetTokens. If that body reads as null, they return
 * ParseResponseError and leave the stored tokens untouched. The password calls only report success
 * or failure. Every call that takes a dto throws on null before sending, and any later exception
 * is returned as an error result rather than thrown.
 */
namespace DraneTra.ClientLibrary.API.v0;

using Extensions;
using Resources;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Every instance is bound to API version 0.1 through the base constructor and shares the given
/// communication service for sending requests and holding tokens.
/// </summary>
public class AuthenticationApi : ApiBase, IAuthenticationApi
{
    public AuthenticationApi(ICommunicationService communicationService)
        : base(communicationService, new ApiVersion(0, 1))
    { }

    /// <summary>
    /// Requests a new token pair. The tokens are stored on the communication service before Ok is
    /// returned, so a caller that sees Ok can rely on SetTokens having run.
    /// </summary>
    public async Task<ApiRequestResult<DTO.Authentication.AuthenticationTokenDto>> RequestTokenAsync(DTO.Authentication.RequestTokenDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("authentication/request-token"), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var tokenData = await response.DeserializeJsonContent<DTO.Authentication.AuthenticationTokenDto>();
                // A success status whose body reads as null gives ParseResponseError instead of
                // Ok, and SetTokens is not called.
                if (tokenData != null)
                {
                    communicationService.SetTokens(tokenData.Token, tokenData.RefreshToken);
                    return ApiRequestResult<DTO.Authentication.AuthenticationTokenDto>.Ok(tokenData);
                }
                else
                {
                    return ApiRequestResult<DTO.Authentication.AuthenticationTokenDto>.Error(RequestError.ParseResponseError);
                }
            }
            else
            {
                // On a failing status, the status code selects the RequestError and the body is
                // read as validation details.
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<DTO.Authentication.AuthenticationTokenDto>.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult<DTO.Authentication.AuthenticationTokenDto>.Error(exception);
        }
    }

    /// <summary>
    /// Exchanges a refresh token for a new pair. Unlike RequestTokenAsync, the new tokens are not
    /// returned to the caller; they are only passed to SetTokens, and the result is a plain Ok.
    /// </summary>
    public async Task<ApiRequestResult> RefreshAccessTokenAsync(DTO.Authentication.RefreshTokenDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("authentication/refresh-token"), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var tokenData = await response.DeserializeJsonContent<DTO.Authentication.AuthenticationTokenDto>();
                if (tokenData != null)
                {
                    communicationService.SetTokens(tokenData.Token, tokenData.RefreshToken);
                    return ApiRequestResult.Ok();
                }
                else
                {
                    return ApiRequestResult.Error(RequestError.ParseResponseError);
                }
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }

    /// <summary>
    /// Local only: asks the communication service to drop its tokens without contacting the server.
    /// </summary>
    public void ClearTokens()
    {
        communicationService.ClearTokens();
    }

    /// <summary>
    /// The password flows post their dto to fixed authentication paths and return no payload, and
    /// none of them touches the stored tokens.
    /// </summary>
    public async Task<ApiRequestResult> ForgotPasswordAsync(DTO.Authentication.ForgotPasswordDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("authentication/forgot-password"), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }

    public async Task<ApiRequestResult> ResetPasswordAsync(DTO.Authentication.ResetPasswordDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("authentication/reset-password"), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }

    /// <summary>
    /// Same shape as forgot and reset password, differing only in its path and dto type.
    /// </summary>
    public async Task<ApiRequestResult> ChangePasswordAsync(DTO.Authentication.ChangePasswordDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("authentication/change-password"), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }
}
