/*
 * Fixed byte lengths that the packet builders, encryptor and parser check inputs against and pad
 * to.
 */
namespace GALNEREL.BelviDor.Defines
{
    public static class DataSizes
    {
        #region Members

        // Common
        public static readonly int KeySize               =  16;
        /// <summary>
        /// Encryption pads to multiples of this value and uses it as the IV length, so changing it
        /// changes every encrypted packet length.
        /// </summary>
        public static readonly int CryptoBlockSize       =  16;
        public static readonly int MacAddressSize        =   6;
        public static readonly int ChipIdSize            =   8;
        public static readonly int ContractorIdSize      =   8;
        public static readonly int UserIdSize            =   4;
        public static readonly int DeviceIdSize          =   6;
        public static readonly int OpenLockSignatureSize =  16;
        public static readonly int NonceSize             =  16;
        public static readonly int EncryptedNonceSize    =  16;
        /// <summary>
        /// Update data shorter than this is filled with 0xFF up to this length.
        /// </summary>
        public static readonly int UpdateDataSize        =  32;

        #endregion
    }
}
