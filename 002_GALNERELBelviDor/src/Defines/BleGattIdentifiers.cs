using System;

namespace GALNEREL.BelviDor.Defines
{
    /// <summary>
    /// The service and its three characteristics differ only in the last hex digit of the first
    /// group, F0 to F3.
    /// </summary>
    public static class BleGattIdentifiers
    {
        #region Members

        /// <summary>
        /// Lock Communication Service
        /// </summary>
        public static readonly Guid communicationServiceGuid   = new Guid("4B5453F0-0451-4000-B000-000000000000");

        /// <summary>
        /// Lock Status Characteristic
        /// </summary>
        public static readonly Guid statusCharacteristicGuid   = new Guid("4B5453F1-0451-4000-B000-000000000000");

        /// <summary>
        /// Lock Command Characteristic
        /// </summary>
        public static readonly Guid commandCharacteristicGuid  = new Guid("4B5453F2-0451-4000-B000-000000000000");

        /// <summary>
        /// Lock Response Characteristic
        /// </summary>
        public static readonly Guid responseCharacteristicGuid = new Guid("4B5453F3-0451-4000-B000-000000000000");


        #endregion
    }
}
