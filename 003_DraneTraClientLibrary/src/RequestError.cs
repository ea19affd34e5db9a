using System;

namespace DraneTra.ClientLibrary
{
    /// <summary>
    ///     Enum representing possible API call request results.
    /// </summary>
    public enum RequestError
    {
        /// <summary>
        /// No error occurred, successfull request.
        /// </summary>
        None,

        /// <summary>
        ///  Exception occurred, request could not be completed.
        /// </summary>
        Exception,

        /// <summary>
        /// Error occurred, requested resource not found for an unknown reason.
        /// </summary>
        ResourceNotFound,

        /// <summary>
        ///  Error occurred, server response could not be parsed to retrieve data.
        /// </summary>
        ParseResponseError,

        /// <summary>
        /// Error occurred, requested access token is invalid.
        /// </summary>
        Unauthorized,

        /// <summary>
        /// Error occurred, requested resource not accessible with the given access token.
        /// </summary>
        Forbidden,

        /// <summary>
        /// The request was not understood by the server.
        /// </summary>
        BadRequest,

        /// <summary>
        /// The server encounterd an unexpected error and could not fulfil the request.
        /// </summary>
        InternalServerError,

        /// <summary>
        /// Error occurred, HTTP status code returned from the server was unknown to the client.
        /// </summary>
        Unknown
    }
}
