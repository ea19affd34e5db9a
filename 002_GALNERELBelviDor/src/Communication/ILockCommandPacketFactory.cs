using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Defines members for a lock command packet factory.
    /// </summary>
    public interface ILockCommandPacketFactory
    {
        /// <summary>
        /// Creates a GetState command.
        /// </summary>
        /// <returns>
        /// The created GetState command.
        /// </returns>
        ILockCommandPacket CreateGetStateCommand();
        /// <summary>
        /// Creates a SetOfflineParameters command.
        /// </summary>
        /// <param name="contractorId">
        /// The contractor ID.
        /// </param>
        /// <param name="userId">
        /// The user ID.
        /// </param>
        /// <param name="deviceId">
        /// The device ID.
        /// </param>
        /// <returns>
        /// The created SetOfflineParameters command.
        /// </returns>
        ILockCommandPacket CreateSetOfflineParametersCommand(IEnumerable<byte> contractorId, IEnumerable<byte> userId, IEnumerable<byte> deviceId);
        /// <summary>
        /// Creates a RequestNonce command.
        /// </summary>
        /// <returns>
        /// The created RequestNonce command.
        /// </returns>
        ILockCommandPacket CreateRequestNonceCommand();
        /// <summary>
        /// Creates a VerifyNonce command.
        /// </summary>
        /// <param name="ownNonce">
        /// The own nonce.
        /// </param>
        /// <param name="lockNonce">
        /// The lock nonce.
        /// </param>
        /// <param name="onlineKey">
        /// The online key.
        /// </param>
        /// <returns>
        /// The created VerifyNonce command.
        /// </returns>
        ILockCommandPacket CreateVerifyNonceCommand(IEnumerable<byte> ownNonce, IEnumerable<byte> lockNonce, IEnumerable<byte> onlineKey);
        /// <summary>
        /// Creates a Unlock command.
        /// </summary>
        /// <param name="chipId">
        /// The chip ID.
        /// </param>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="signature">
        /// The signature.
        /// </param>
        /// <param name="maxUsageCount">
        /// The maximal usage count.
        /// </param>
        /// <returns>
        /// The created Unlock command.
        /// </returns>
        ILockCommandPacket CreateUnlockCommand(IEnumerable<byte> chipId, long? timestamp = null, IEnumerable<byte> signature = null, ushort maxUsageCount = 0);
        /// <summary>
        /// Creates a Produce command.
        /// </summary>
        /// <param name="installationKey">
        /// The installation key.
        /// </param>
        /// <param name="macAddress">
        /// The MAC address.
        /// </param>
        /// <returns>
        /// The created Produce command.
        /// </returns>
        ILockCommandPacket CreateProduceCommand(IEnumerable<byte> installationKey, IEnumerable<byte> macAddress);
        /// <summary>
        /// Creates a Configure command.
        /// </summary>
        /// <param name="chipId">
        /// The chip ID.
        /// </param>
        /// <param name="onlineKey">
        /// The online key.
        /// </param>
        /// <param name="offlineKey">
        /// The offline key.
        /// </param>
        /// <returns>
        /// The created Configure command.
        /// </returns>
        ILockCommandPacket CreateConfigureCommand(IEnumerable<byte> chipId, IEnumerable<byte> onlineKey, IEnumerable<byte> offlineKey);
        /// <summary>
        /// Creates a Dispose command.
        /// </summary>
        /// <param name="installationKey">
        /// The installation key.
        /// </param>
        /// <param name="chipId">
        /// The chip ID.
        /// </param>
        /// <returns>
        /// The created Dispose command.
        /// </returns>
        ILockCommandPacket CreateDisposeCommand(IEnumerable<byte> installationKey, IEnumerable<byte> chipId);
        /// <summary>
        /// Creates a WriteData command.
        /// </summary>
        /// <param name="offset">
        /// The update data offset.
        /// </param>
        /// <param name="data">
        /// The update data chunk.
        /// </param>
        /// <returns>
        /// The created WriteData command.
        /// </returns>
        ILockCommandPacket CreateWriteUpdateDataCommand(uint offset, IEnumerable<byte> data);
        /// <summary>
        /// Creates a Reset command.
        /// </summary>
        /// <returns>
        /// The created Reset command.
        /// </returns>
        ILockCommandPacket CreateResetCommand();
    }
}
