/*
 * Encrypts lock command packets in place and derives the keys used for that. Each encrypt method
 * rejects a null packet, a packet already flagged as encrypted, or a key that is not
 * DataSizes.KeySize long. It then hands a zero-padded buffer to ICryptoService and sets the
 * matching bit in Flags, which is what blocks a second encryption. Online and offline modes
 * encrypt the command byte together with the data; install mode encrypts only the data. The key
 * derivation methods check every input length first, and any exception from the crypto service
 * becomes a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using GALNEREL.BelviDor.Services;
using GALNEREL.BelviDor.Defines;


namespace GALNEREL.BelviDor.Communication
{
    public class LockCommandEncryptor : ILockCommandEncryptor
    {
        /// <summary>
        /// Does the cipher and key-derivation work; the constructor refuses null, so the methods
        /// call it without checking.
        /// </summary>
        private readonly ICryptoService cryptoService;


        #region Constructors

        public LockCommandEncryptor(ICryptoService cryptoService)
        {
            this.cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }

        #endregion


        #region ILockCommandEncryptor Members

        /// <summary>
        /// Builds the command byte followed by Data, pads it with zeros to a CryptoBlockSize
        /// multiple and replaces Data with the ciphertext, while Command keeps its plain value. For
        /// example, a command with 5 data bytes gives 6 bytes, padded to 16. nextIv stays null on
        /// each early rejection.
        /// </summary>
        public bool OnlineEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<byte> sessionKey, IEnumerable<byte> iv, out IEnumerable<byte> nextIv)
        {
            nextIv = null;

            // Refusing a packet that already carries any encryption flag keeps it from being
            // encrypted twice.
            if (lockCommandPacket == null || this.CheckIfPacketIsEncrypted(lockCommandPacket))
            {
                return false;
            }

            if (sessionKey == null || sessionKey.Count() != DataSizes.KeySize)
            {
                return false;
            }

            // Data is assigned only after Encrypt returns, so when an exception turns into false,
            // Data and Flags keep their old values.
            try
            {
                if (lockCommandPacket.Data != null)
                {
                    lockCommandPacket.Data = this.cryptoService.Encrypt(sessionKey, iv, PadLengthToMultiple(new byte[] { lockCommandPacket.Command }.Concat(lockCommandPacket.Data), DataSizes.CryptoBlockSize), out nextIv);
                }
                else
                {
                    // A packet without data still sends its command, padded alone to one 16-byte
                    // block.
                    lockCommandPacket.Data = this.cryptoService.Encrypt(sessionKey, iv, PadLengthToMultiple(new byte[] { lockCommandPacket.Command }, DataSizes.CryptoBlockSize), out nextIv);
                }
                lockCommandPacket.Flags |= (byte)LockCommandFlags.OnlineEncrypted;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypts command and data together under the derived offline key with an IV of
        /// CryptoBlockSize zero bytes, then splits the ciphertext back across the packet. For
        /// example, a command with 20 data bytes is padded from 21 to 32 bytes, and a 32-byte
        /// result leaves 1 byte in Command and 31 in Data.
        /// </summary>
        public bool OfflineEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<byte> derivedOfflineKey)
        {
            // Validate parameters
            if (lockCommandPacket == null || this.CheckIfPacketIsEncrypted(lockCommandPacket))
            {
                return false;
            }

            if (derivedOfflineKey == null || derivedOfflineKey.Count() != DataSizes.KeySize)
            {
                return false;
            }

            try
            {
                IReadOnlyList<byte> encryptedPacket = null;
                // The payload has to be formatted to data so that the first byte is the command and every other byte is one byte of data
                if (lockCommandPacket.Data != null)
                {
                    encryptedPacket = this.cryptoService.Encrypt(derivedOfflineKey, new byte[DataSizes.CryptoBlockSize], PadLengthToMultiple(new byte[] { lockCommandPacket.Command }.Concat(lockCommandPacket.Data), DataSizes.CryptoBlockSize));
                }
                else
                {
                    encryptedPacket = this.cryptoService.Encrypt(derivedOfflineKey, new byte[DataSizes.CryptoBlockSize], PadLengthToMultiple(new byte[] { lockCommandPacket.Command }, DataSizes.CryptoBlockSize));
                }

                // Sanity check
                if (encryptedPacket == null || encryptedPacket.Count == 0)
                {
                    return false;
                }

                // Change the encrypted version into "payload first byte as command and other bytes as data" format
                lockCommandPacket.Command = encryptedPacket[0];
                // Copying into a List fixes the bytes now instead of keeping a lazy view over the
                // cipher output.
                lockCommandPacket.Data    = new List<byte>(encryptedPacket.Skip(1).Take(encryptedPacket.Count - 1));
                lockCommandPacket.Flags  |= (byte)LockCommandFlags.OfflineEncrypted;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only Data is encrypted here, with a zero IV, and Command stays readable. When Data is
        /// null nothing is encrypted, yet the InstallEncrypted flag is still set and true is
        /// returned.
        /// </summary>
        public bool InstallEncryptPacket(ILockCommandPacket lockCommandPacket, IEnumerable<byte> installationKey)
        {
            // Validate parameters
            if (lockCommandPacket == null || this.CheckIfPacketIsEncrypted(lockCommandPacket))
            {
                return false;
            }

            if (installationKey == null || installationKey.Count() != DataSizes.KeySize)
            {
                return false;
            }

            try
            {
                if (lockCommandPacket.Data != null)
                {
                    lockCommandPacket.Data = this.cryptoService.Encrypt(installationKey, new byte[DataSizes.CryptoBlockSize], PadLengthToMultiple(lockCommandPacket.Data, DataSizes.CryptoBlockSize));
                }

                lockCommandPacket.Flags |= (byte)LockCommandFlags.InstallEncrypted;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when any of the three encryption flags is set. The assert runs only in debug
        /// builds; otherwise a null packet throws on the Flags access, which is why the encrypt
        /// methods test for null first.
        /// </summary>
        public bool CheckIfPacketIsEncrypted(IReadOnlyLockCommandPacket lockCommandPacket)
        {
            Debug.Assert(lockCommandPacket != null);
            return ((LockCommandFlags)lockCommandPacket.Flags).HasFlag(LockCommandFlags.InstallEncrypted) ||
                   ((LockCommandFlags)lockCommandPacket.Flags).HasFlag(LockCommandFlags.OfflineEncrypted) ||
                   ((LockCommandFlags)lockCommandPacket.Flags).HasFlag(LockCommandFlags.OnlineEncrypted);
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Appends zero bytes until the length is a multiple of multiple. Input that is already
        /// aligned comes back unchanged, and a multiple of 0 returns the input as is, which avoids
        /// a division by zero. Example: 17 bytes with multiple 16 gives mod 1, so 15 zeros are
        /// added to make 32. The result is lazy, so dataToPad is enumerated again when it is read.
        /// </summary>
        private static IEnumerable<byte> PadLengthToMultiple(IEnumerable<byte> dataToPad, Int32 multiple)
        {
            Debug.Assert(dataToPad != null);
            if (multiple == 0)
            {
                return dataToPad;
            }

            int dataLen = dataToPad.Count();
            int mod     = dataLen % multiple;

            if (mod == 0)
            {
                return dataToPad;
            }
            else
            {
                return dataToPad.Concat(new byte[multiple - mod]);
            }
        }

        #endregion


        #region Members

        /// <summary>
        /// Every identifier must have its DataSizes length. The crypto service then chains them
        /// with a zero IV in the fixed order contractor, user, device, year, week, so that order is
        /// part of the derivation input.
        /// </summary>
        public bool ComputeDerivedOfflineKey(IEnumerable<byte> offlineKey,
                                             IEnumerable<byte> contractorId,
                                             IEnumerable<byte> userId,
                                             IEnumerable<byte> deviceId,
                                             Int32 week,
                                             Int32 year,
                                             out IReadOnlyList<byte> derivedKey
                                             )
        {
            derivedKey = null;

            // Validate parameters
            if (offlineKey == null || offlineKey.Count() != DataSizes.KeySize)
            {
                return false;
            }

            if (contractorId == null || contractorId.Count() != DataSizes.ContractorIdSize)
            {
                return false;
            }

            if (userId == null || userId.Count() != DataSizes.UserIdSize)
            {
                return false;
            }

            if (deviceId == null || deviceId.Count() != DataSizes.DeviceIdSize)
            {
                return false;
            }

            // Convert integers to byte arrays
            byte[] yearBytes = new byte[]
            {
                (byte)((year >> 0) & 0xFF),
                (byte)((year >> 8) & 0xFF)
            };

            byte[] weekBytes = new byte[]
            {
                (byte)((week >> 0) & 0xFF)
            };

            try
            {
                derivedKey = this.cryptoService.DeriveKeyChain(offlineKey, new byte[DataSizes.CryptoBlockSize], new IEnumerable<byte>[]{ contractorId, userId, deviceId, yearBytes, weekBytes });
                return derivedKey != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The lock nonce comes first and the own nonce second, 32 bytes in all; they are derived
        /// with the online key and a zero IV, so the nonce order is part of the input.
        /// </summary>
        public bool ComputeOnlineSessionKey(IEnumerable<byte> onlineKey,
                                            IEnumerable<byte> ownNonce,
                                            IEnumerable<byte> lockNonce,
                                            out IReadOnlyList<byte> sessionKey
                                            )
        {
            sessionKey = null;

            // Validate parameters
            if (onlineKey == null || onlineKey.Count() != DataSizes.KeySize)
            {
                return false;
            }

            if (ownNonce == null || ownNonce.Count() != DataSizes.NonceSize)
            {
                return false;
            }

            if (lockNonce == null || lockNonce.Count() != DataSizes.NonceSize)
            {
                return false;
            }

            try
            {
                sessionKey = this.cryptoService.DeriveKey(onlineKey, new byte[DataSizes.CryptoBlockSize], lockNonce.Concat(ownNonce));
                return sessionKey != null;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
