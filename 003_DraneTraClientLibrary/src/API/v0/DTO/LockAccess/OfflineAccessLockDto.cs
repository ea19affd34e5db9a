using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.LockAccess
{
    /// <summary>
    /// Transport object describing a lock together with its barrels, their access rights and the
    /// keys, so that access can be granted without a server connection.
    /// </summary>
    public class OfflineAccessLockDto
    {
        /// <summary>
        /// Id of the lock.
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
        ///     Custom charging time (in seconds, while magnetized) of the lock.
        /// </summary>
        public ushort? CustomChargingTime { get; set; }

        /// <summary>
        ///     System identifier of the lock (needed to validate the LockAccessKey).
        /// </summary>
        public byte[] SystemId { get; set; }

        /// <summary>
        /// Lock barrels associated with the lock.
        /// </summary>
        public List<LockBarrelDto> LockBarrels { get; set; } = new List<LockBarrelDto>();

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

            /// <summary>
            /// Access rights to access the lock barrel of the lock.
            /// </summary>
            public List<AccessRightDto> AccessRights { get; set; } = new List<AccessRightDto>();
        }

        /// <summary>
        /// Access right on one barrel. Start and End bound the whole validity, DayStartTime and
        /// DayEndTime bound each day, and the weekday flags choose the days. OfflineAvailability is
        /// counted in days. MaximumKeyUseCount is a ushort, while CurrentKeyUseCount is a uint and
        /// can hold larger values.
        /// </summary>
        public class AccessRightDto
        {
            /// <summary>
            ///     Access right id (primary key).
            /// </summary>
            public int AccessRightId { get; set; }

            /// <summary>
            /// Name of the access right.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            ///     Validity start time of the access right.
            /// </summary>
            public DateTime Start { get; set; }

            /// <summary>
            ///     Validity end time of the access right.
            /// </summary>
            public DateTime End { get; set; }

            /// <summary>
            ///     Daily opening start time of the lock barrel.
            /// </summary>
            public TimeSpan? DayStartTime { get; set; }

            /// <summary>
            ///     Daily opening end time of the lock barrel.
            /// </summary>
            public TimeSpan? DayEndTime { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Mondays.
            /// </summary>
            public bool OnMonday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Tuesdays.
            /// </summary>
            public bool OnTuesday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Wednesdays.
            /// </summary>
            public bool OnWednesday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Thursdays.
            /// </summary>
            public bool OnThursday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Fridays.
            /// </summary>
            public bool OnFriday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Saturdays.
            /// </summary>
            public bool OnSaturday { get; set; }

            /// <summary>
            ///     Is the lock barrel opening on Sundays.
            /// </summary>
            public bool OnSunday { get; set; }

            /// <summary>
            ///     Offline availability of the access right in days.
            /// </summary>
            public uint OfflineAvailability { get; set; }

            /// <summary>
            ///     Maximum amount of times the access right key can be used.
            /// </summary>
            public ushort MaximumKeyUseCount { get; set; }

            /// <summary>
            ///     Current use count of the access right key.
            /// </summary>
            public uint CurrentKeyUseCount { get; set; }

            /// <summary>
            ///     Lock access list containing the keys for a specific week.
            /// </summary>
            public List<LockAccessDto> LockAccessKeys { get; set; } = new List<LockAccessDto>();
        }

        /// <summary>
        /// Key pair for one calendar week, identified by Week and Year together. The Week value
        /// alone repeats from year to year, so a lookup has to match both fields.
        /// SetParametersCommand carries the offline part and UnlockCommand the online part,
        /// matching the split used in the other LockAccessDto.
        /// </summary>
        public class LockAccessDto
        {
            /// <summary>
            ///     Week to receive key for.
            /// </summary>
            public int Week { get; set; }

            /// <summary>
            ///     Year to receive key for.
            /// </summary>
            public int Year { get; set; }

            /// <summary>
            /// The offline part of the key.
            /// </summary>
            public byte[] SetParametersCommand { get; set; }

            /// <summary>
            /// The online part of the key.
            /// </summary>
            public byte[] UnlockCommand { get; set; }
        }
    }
}
