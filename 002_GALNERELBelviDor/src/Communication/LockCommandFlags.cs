using System;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Represents possible command flags.
    /// </summary>
    [Flags]
    public enum LockCommandFlags : byte
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Offline encryption.
        /// </summary>
        OfflineEncrypted = 0x01,
        /// <summary>
        /// Online encryption.
        /// </summary>
        OnlineEncrypted = 0x02,
        /// <summary>
        /// Installation encryption.
        /// </summary>
        InstallEncrypted = 0x04,
    }
}
