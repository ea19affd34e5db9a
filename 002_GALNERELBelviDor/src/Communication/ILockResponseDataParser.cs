using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Defines members for a lock command response data parser.
    /// </summary>
    public interface ILockResponseDataParser
    {
        /// <summary>
        /// Parses given data of a GetState command response.
        /// </summary>
        /// <param name="responseData">
        /// The response data.
        /// </param>
        /// <returns>
        /// The parsed response data.
        /// </returns>
        GetStateCommandResponseData ParseGetStateCommandResponse(IReadOnlyList<byte> responseData);
        /// <summary>
        /// Parses given data of a Produce command response.
        /// </summary>
        /// <param name="responseData">
        /// The response data.
        /// </param>
        /// <returns>
        /// The parsed response data.
        /// </returns>
        ProduceCommandResponseData ParseProduceCommandResponse(IReadOnlyList<byte> responseData);
        /// <summary>
        /// Parses given data of a RequestNonce command response.
        /// </summary>
        /// <param name="responseData">
        /// The response data.
        /// </param>
        /// <returns>
        /// The parsed response data.
        /// </returns>
        RequestNonceCommandResponseData ParseRequestNonceCommandResponse(IReadOnlyList<byte> responseData);
        /// <summary>
        /// Parses given data of a VerifyNonce command response.
        /// </summary>
        /// <param name="responseData">
        /// The response data.
        /// </param>
        /// <returns>
        /// The parsed response data.
        /// </returns>
        VerifyNonceCommandResponseData ParseVerifyNonceCommandResponse(IReadOnlyList<byte> responseData);
    }
}
