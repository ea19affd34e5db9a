using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Locks
{
    /// <summary>
    ///     Tansport object describing a lock.
    /// </summary>
    public class LockDto : ChangeTrackingDto
    {
        /// <summary>
        ///     Id of the lock.
        /// </summary>
        public int LockId { get; set; }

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
        ///     System identifier of the lock (used to set new keys to the lock).
        /// </summary>
        public byte[] SystemId { get; set; }

        /// <summary>
        ///     Custom charging time (in seconds, while magnetized) of the lock.
        /// </summary>
        public ushort? CustomChargingTime { get; set; }

        /// <summary>
        ///     Clears the offline, online and installation keys of the lock.
        /// </summary>
        public void ClearKeys()
        {
            // Clears all three key fields so the key material is not kept on the object; the other
            // properties of the lock are left as they are.
            OfflineKey = null;
            OnlineKey = null;
            InstallationKey = null;
        }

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
        ///     Organisation of the lock.
        /// </summary>
        public OrganisationDto Organisation { get; set; }

        /// <summary>
        ///     Lock barrels of the lock.
        /// </summary>
        public List<LockBarrelDto> LockBarrels { get; set; } = new List<LockBarrelDto>();

        /// <summary>
        ///     Organisation DTO.
        /// </summary>
        public class OrganisationDto
        {
            /// <summary>
            ///     Id of the organisation.
            /// </summary>
            public int OrganisationId { get; set; }

            /// <summary>
            ///     Name of the organisation.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        ///     Lock barrel DTO.
        /// </summary>
        public class LockBarrelDto
        {
            /// <summary>
            ///     Lock barrel id (primary key).
            /// </summary>
            public int LockBarrelId { get; set; }

            /// <summary>
            ///     Index of the lock barrel on the lock.
            /// </summary>
            public byte Index { get; set; }

            /// <summary>
            ///     Description of the lock barrel.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            ///     Time to keep the lock barrel opened while magnetized.
            /// </summary>
            public byte? CustomOpeningTime { get; set; }
        }
    }
}
