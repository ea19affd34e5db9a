/*
 * Turns raw response bytes from the lock into typed result objects. Each parse method returns null
 * when the data is null or shorter than required, and ignores bytes beyond what it reads. It
 * copies the bytes it keeps into a new list, so the immutable result classes below do not depend
 * on the response buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALNEREL.BelviDor.Defines;

namespace GALNEREL.BelviDor.Communication
{
    public class LockResponseDataParser : ILockResponseDataParser
    {
        /// <summary>
        /// Needs at least 9 bytes: byte 0 holds state bits and bytes 1 to 8 the chip ID. Bits 0, 1
        /// and 2 map to open, can open and was open; bits 4 to 7 map to install, hardware, online
        /// and offline key set; bit 3 is not read. Example: 0x51 sets bits 0, 4 and 6, so IsOpen,
        /// InstallKeyIsSet and OnlineKeyIsSet are true.
        /// </summary>
        public GetStateCommandResponseData ParseGetStateCommandResponse(IReadOnlyList<Byte> responseData)
        {
            if (responseData == null || responseData.Count < DataSizes.ChipIdSize + 1)
            {
                return null;
            }

            Byte stateFlags = responseData[0];
            return new GetStateCommandResponseData(responseData.Skip(1).Take(DataSizes.ChipIdSize).ToList(),
                                                   (stateFlags & (1 << 0)) != 0,
                                                   (stateFlags & (1 << 1)) != 0,
                                                   (stateFlags & (1 << 2)) != 0,
                                                   (stateFlags & (1 << 4)) != 0,
                                                   (stateFlags & (1 << 5)) != 0,
                                                   (stateFlags & (1 << 6)) != 0,
                                                   (stateFlags & (1 << 7)) != 0);
        }

        /// <summary>
        /// Unlike the state response, the chip ID here starts at byte 0 with no state byte before
        /// it.
        /// </summary>
        public ProduceCommandResponseData ParseProduceCommandResponse(IReadOnlyList<Byte> responseData)
        {
            if (responseData == null || responseData.Count < DataSizes.ChipIdSize)
            {
                return null;
            }

            return new ProduceCommandResponseData(responseData.Take(DataSizes.ChipIdSize).ToList());
        }

        /// <summary>
        /// Keeps the first 16 bytes as the encrypted nonce; a response of 15 bytes or fewer yields
        /// null.
        /// </summary>
        public RequestNonceCommandResponseData ParseRequestNonceCommandResponse(IReadOnlyList<Byte> responseData)
        {
            if (responseData == null || responseData.Count < DataSizes.EncryptedNonceSize)
            {
                return null;
            }

            return new RequestNonceCommandResponseData(responseData.Take(DataSizes.EncryptedNonceSize).ToList());
        }

        /// <summary>
        /// Uses the same layout and length rule as the request nonce response.
        /// </summary>
        public VerifyNonceCommandResponseData ParseVerifyNonceCommandResponse(IReadOnlyList<Byte> responseData)
        {
            if (responseData == null || responseData.Count < DataSizes.EncryptedNonceSize)
            {
                return null;
            }

            return new VerifyNonceCommandResponseData(responseData.Take(DataSizes.EncryptedNonceSize).ToList());
        }
    }

    


    /// <summary>
    /// Immutable snapshot of the decoded state byte and chip ID; every value is set once by the
    /// constructor.
    /// </summary>
    public class GetStateCommandResponseData
    {
        public GetStateCommandResponseData(IReadOnlyList<Byte> chipId, Boolean isOpen, Boolean canOpen, Boolean wasOpen, Boolean installKeyIsSet, Boolean hardwareKeyIsSet, Boolean onlineKeyIsSet, Boolean offlineKeyIsSet)
        {
            this.ChipId           = chipId;
            this.IsOpen           = isOpen;
            this.CanOpen          = canOpen;
            this.WasOpen          = wasOpen;
            this.InstallKeyIsSet  = installKeyIsSet;
            this.HardwareKeyIsSet = hardwareKeyIsSet;
            this.OnlineKeyIsSet   = onlineKeyIsSet;
            this.OfflineKeyIsSet  = offlineKeyIsSet;
        }

        #region Members

        public IReadOnlyList<Byte> ChipId { get; }

        public Boolean IsOpen { get; }

        public Boolean CanOpen { get; }

        public Boolean WasOpen { get; }

        public Boolean InstallKeyIsSet { get; }

        public Boolean HardwareKeyIsSet { get; }

        public Boolean OnlineKeyIsSet { get; }

        public Boolean OfflineKeyIsSet { get; }

        #endregion
    }

    public class ProduceCommandResponseData
    {
        public ProduceCommandResponseData(IReadOnlyList<Byte> chipId)
        {
            this.ChipId = chipId;
        }

        #region Members

        public IReadOnlyList<Byte> ChipId { get; }

        #endregion
    }

    /// <summary>
    /// Holds the nonce exactly as received, still encrypted.
    /// </summary>
    public class RequestNonceCommandResponseData
    {
        public RequestNonceCommandResponseData(IReadOnlyList<Byte> encryptedNonce)
        {
            this.EncryptedNonce = encryptedNonce;
        }

        #region Members

        public IReadOnlyList<Byte> EncryptedNonce { get; }

        #endregion
    }

    public class VerifyNonceCommandResponseData
    {
        public VerifyNonceCommandResponseData(IReadOnlyList<Byte> encryptedNonce)
        {
            this.EncryptedNonce = encryptedNonce;
        }

        #region Members

        public IReadOnlyList<Byte> EncryptedNonce { get; }

        #endregion
    }
}
