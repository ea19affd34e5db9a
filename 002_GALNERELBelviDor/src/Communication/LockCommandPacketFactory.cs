/*
 * Builds unencrypted command packets for the lock, each with a command code and a payload laid out
 * byte by byte. Builders with arguments check their byte sequences against DataSizes and throw
 * ArgumentException when one is null or the wrong size; the optional unlock signature is the one
 * exception. Data is assembled with lazy LINQ concatenation, so the caller's sequences are read
 * when the packet is enumerated. Multi-byte integers are written low byte first. Only
 * CreateVerifyNonceCommand uses the crypto service, and only CreateUnlockCommand without a
 * timestamp uses the date-time service; both services may be null and are checked there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALNEREL.BelviDor.Services;
using GALNEREL.BelviDor.Defines;

namespace GALNEREL.BelviDor.Communication
{
    public class LockCommandPacketFactory : ILockCommandPacketFactory
    {
        private readonly ICryptoService cryptoService;
        private readonly IDateTimeService dateTimeService;


        // Constructors

        public LockCommandPacketFactory(ICryptoService cryptoService, IDateTimeService dateTimeService)
        {
            this.cryptoService  = cryptoService;
            this.dateTimeService = dateTimeService;
        }

        #region ILockCommandPacketFactory Members

        /// <summary>
        /// The payload is online key, offline key, chip ID and eight zero bytes: 16 + 16 + 8 + 8 =
        /// 48 bytes. With the command byte prepended by online encryption that makes 49, which is
        /// padded to 64.
        /// </summary>
        public ILockCommandPacket CreateConfigureCommand(IEnumerable<Byte> chipId, IEnumerable<Byte> onlineKey, IEnumerable<Byte> offlineKey)
        {
            if (chipId == null || chipId.Count() != DataSizes.ChipIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(chipId));
            }

            if (onlineKey == null || onlineKey.Count() != DataSizes.KeySize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(onlineKey));
            }

            if (offlineKey == null || offlineKey.Count() != DataSizes.KeySize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(offlineKey));
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.Configure,
                Data = onlineKey.Concat(offlineKey).Concat(chipId).Concat(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 })
            };
        }

        /// <summary>
        /// The payload is installation key, chip ID and seven zero bytes, 16 + 8 + 7 = 31 bytes, so
        /// the command byte plus data make exactly 32.
        /// </summary>
        public ILockCommandPacket CreateDisposeCommand(IEnumerable<Byte> installationKey, IEnumerable<Byte> chipId)
        {
            if (installationKey == null || installationKey.Count() != DataSizes.KeySize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(installationKey));
            }

            if (chipId == null || chipId.Count() != DataSizes.ChipIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(chipId));
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.Dispose,
                Data = installationKey.Concat(chipId).Concat(new byte[] { 0, 0, 0, 0, 0, 0, 0 })
            };
        }

        /// <summary>
        /// Carries no payload, so Data stays null.
        /// </summary>
        public ILockCommandPacket CreateGetStateCommand()
        {
            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.GetState
            };
        }

        /// <summary>
        /// The payload is the 16-byte installation key followed by the six MAC address bytes in
        /// reverse order, 22 bytes in all; a MAC given as 01 02 03 04 05 06 is sent as 06 05 04 03
        /// 02 01.
        /// </summary>
        public ILockCommandPacket CreateProduceCommand(IEnumerable<Byte> installationKey, IEnumerable<Byte> macAddress)
        {
            if (installationKey == null || installationKey.Count() != DataSizes.KeySize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(installationKey));
            }

            if (macAddress == null || macAddress.Count() != DataSizes.MacAddressSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(macAddress));
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.Produce,
                Data = installationKey.Concat(macAddress.Reverse())
            };
        }

        public ILockCommandPacket CreateRequestNonceCommand()
        {
            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.RequestNonce
            };
        }


        public ILockCommandPacket CreateResetCommand()
        {
            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.Reset,
                Data = new Byte[8]
            };
        }

        /// <summary>
        /// The payload is contractor ID, user ID and device ID back to back, 8 + 4 + 6 = 18 bytes.
        /// These are the same three values that ComputeDerivedOfflineKey chains.
        /// </summary>
        public ILockCommandPacket CreateSetOfflineParametersCommand(IEnumerable<Byte> contractorId, IEnumerable<Byte> userId, IEnumerable<Byte> deviceId)
        {
            if (contractorId == null || contractorId.Count() != DataSizes.ContractorIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(contractorId));
            }

            if (userId == null || userId.Count() != DataSizes.UserIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(userId));
            }

            if (deviceId == null || deviceId.Count() != DataSizes.DeviceIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(deviceId));
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.SetOfflineParameters,
                Data = contractorId.Concat(userId).Concat(deviceId)
            };
        }

        /// <summary>
        /// The payload is 36 bytes: maxUsageCount as four bytes low byte first, the chip ID, the
        /// 16-byte signature, and the timestamp as eight bytes low byte first. maxUsageCount is 16
        /// bits wide, so its third and fourth bytes are always zero; 0x0102 gives 02 01 00 00.
        /// </summary>
        public ILockCommandPacket CreateUnlockCommand(IEnumerable<Byte> chipId, Int64? timestamp = null, IEnumerable<Byte> signature = null, UInt16 maxUsageCount = 0)
        {
            // The default is applied before validation, so a null signature becomes 16 zero bytes
            // and passes, while a signature of any other length is still rejected.
            signature = signature ?? new byte[DataSizes.OpenLockSignatureSize];

            if (chipId == null || chipId.Count() != DataSizes.ChipIdSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(chipId));
            }

            if (signature.Count() != DataSizes.OpenLockSignatureSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(signature));
            }

            // Without a timestamp, the date-time service's current Unix time minus 60000 is used.
            // With the UTC service shown here that value is in milliseconds, so the packet carries
            // a time one minute earlier.
            if (timestamp == null)
            {
                if (dateTimeService == null)
                {
                    throw new NullReferenceException("dateTimeService has to be set to use the function without specifying a timestamp.");
                }
                else
                {
                    timestamp = dateTimeService.CurrentUnixTimestamp - 60000;
                }
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.Unlock,
                Data = new Byte[] { (Byte)((maxUsageCount >> 0) & 0xFF), (Byte)((maxUsageCount >> 8) & 0xFF), (Byte)((maxUsageCount >> 16) & 0xFF), (Byte)((maxUsageCount >> 24) & 0xFF) }
                        .Concat(chipId)
                        .Concat(signature)
                        .Concat(new byte[] { (byte)((timestamp.Value >> 0) & 0xFF),
                                             (byte)((timestamp.Value >> 8) & 0xFF),
                                             (byte)((timestamp.Value >> 16) & 0xFF),
                                             (byte)((timestamp.Value >> 24) & 0xFF),
                                             (byte)((timestamp.Value >> 32) & 0xFF),
                                             (byte)((timestamp.Value >> 40) & 0xFF),
                                             (byte)((timestamp.Value >> 48) & 0xFF),
                                             (byte)((timestamp.Value >> 56) & 0xFF) })
            };
        }

        /// <summary>
        /// Encrypts the scrambled lock nonce followed by the own nonce under the online key with a
        /// zero IV, and stores the ciphertext as Data. Flags stay zero, so CheckIfPacketIsEncrypted
        /// still reports this packet as unencrypted.
        /// </summary>
        public ILockCommandPacket CreateVerifyNonceCommand(IEnumerable<Byte> ownNonce, IEnumerable<Byte> lockNonce, IEnumerable<Byte> onlineKey)
        {
            if (ownNonce == null || ownNonce.Count() != DataSizes.NonceSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(ownNonce));
            }

            if (lockNonce == null || lockNonce.Count() != DataSizes.NonceSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(lockNonce));
            }

            if (onlineKey == null || onlineKey.Count() != DataSizes.KeySize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(onlineKey));
            }

            if (this.cryptoService == null)
            {
                throw new NullReferenceException("Function can not be used if a crypto service was not set.");
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.VerifyNonce,
                Data = this.cryptoService.Encrypt(onlineKey, new byte[DataSizes.CryptoBlockSize], this.cryptoService.ScrambleBytes(lockNonce).Concat(ownNonce))
            };
        }

        /// <summary>
        /// The payload is eight zero bytes, the offset as four bytes low byte first, then exactly
        /// 32 data bytes, 44 bytes in all. Shorter data is filled with 0xFF rather than zero, so 20
        /// bytes get 12 bytes of 0xFF. An offset of 0x1000 is written as 00 10 00 00.
        /// </summary>
        public ILockCommandPacket CreateWriteUpdateDataCommand(UInt32 offset, IEnumerable<Byte> data)
        {
            if (data == null || data.Count() > DataSizes.UpdateDataSize)
            {
                throw new ArgumentException("Invalid parameter size.", nameof(data));
            }

            if (data.Count() < DataSizes.UpdateDataSize)
            {
                var dataFill = new Byte[DataSizes.UpdateDataSize - data.Count()];
                for (int i = 0; i < dataFill.Length; i++)
                {
                    dataFill[i] = 0xFF;
                }
                data = data.Concat(dataFill);
            }

            return new LockCommandPacket()
            {
                Command = (Byte)LockCommand.WriteUpdateData,
                Data = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }
                        .Concat(new byte[] { (byte)((offset >> 0) & 0xFF), (byte)((offset >> 8) & 0xFF), (byte)((offset >> 16) & 0xFF), (byte)((offset >> 24) & 0xFF) })
                        .Concat(data)
            };
        }

        #endregion
    }
}
