using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Transport object containing the data to be updated for a lock.
    /// </summary>
    public class UpdateLockDto
    {
        /// <summary>
        ///     Name of the lock.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Address of the lock.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        ///     Latitude of the lock.
        /// </summary>
        public double? Latitude { get; set; }

        /// <summary>
        ///     Longitude of the lock.
        /// </summary>
        public double? Longitude { get; set; }

        /// <summary>
        ///     Lock barrels of the lock.
        /// </summary>
        public List<LockBarrelDto> LockBarrels { get; set; } = new List<LockBarrelDto>();

        /// <summary>
        ///     Custom charging time (in seconds, while magnet is attached) for the lock.
        /// </summary>
        public ushort? CustomChargingTime { get; set; }

        /// <summary>
        ///     Key for setting lock functional parameter such as access rights, offline access configuration and so on.
        /// </summary>
        public byte[] OfflineKey { get; set; }

        /// <summary>
        ///     Key for opening the lock.
        /// </summary>
        public byte[] OnlineKey { get; set; }

        /// <summary>
        ///     Key for installing new lock (for example, change lock barrels).
        /// </summary>
        public byte[] InstallationKey { get; set; }

        /// <summary>
        ///     Lock barrel DTO.
        /// </summary>
        public class LockBarrelDto
        {
            /// <summary>
            ///     Lock barrel Id (primary key).
            /// </summary>
            public int? LockBarrelId { get; set; }

            /// <summary>
            ///     Index of the lock barrel (multiple lock barrels can be present on a single lock).
            /// </summary>
            public byte Index { get; set; }

            /// <summary>
            ///     Description of the lock barrel (can be a room number for structural hotel locks for example).
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            ///     Amount of time (in seconds) that the lock barrel is active while the magnet is hold to the lock barrel.
            /// </summary>
            public byte? CustomOpeningTime { get; set; }
        }
    }
}
