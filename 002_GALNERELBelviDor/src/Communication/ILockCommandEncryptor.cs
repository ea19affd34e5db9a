/*
 * Declares the operations that encrypt a lock command packet in place under one of three keys,
 * detect whether a packet already carries an encryption flag, and derive the offline and online
 * keys those operations take; each member reports failure through its Boolean result.
 */
using System;
using System.Collections.Generic;


namespace GALNEREL.BelviDor.Communication
{
    public interface ILockCommandEncryptor
    {
        /// <summary>
        /// nextIv receives the IV the crypto service returns after encrypting, ready to pass as iv
        /// to the following call.
        /// </summary>
        bool OnlineEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<Byte> sessionKey, IEnumerable<Byte> iv, out IEnumerable<Byte> nextIv);
        bool OfflineEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<Byte> derivedOfflineKey);
        bool InstallEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<Byte> installationKey);

        bool CheckIfPacketIsEncrypted(IReadOnlyLockCommandPacket lockCommandPacket);

        /// <summary>
        /// The identifiers, week and year together select one derived key; the key comes back
        /// through derivedKey.
        /// </summary>
        bool ComputeDerivedOfflineKey(IEnumerable<Byte> offlineKey,
                                      IEnumerable<Byte> contractorId,
                                      IEnumerable<Byte> userId,
                                      IEnumerable<Byte> deviceId,
                                      Int32 week,
                                      Int32 year,
                                      out IReadOnlyList<Byte> derivedKey
                                      );

        bool ComputeOnlineSessionKey(IEnumerable<Byte> onlineKey,
                                     IEnumerable<Byte> ownNonce,
                                     IEnumerable<Byte> lockNonce,
                                     out IReadOnlyList<Byte> sessionKey
                                     );
    }
}
