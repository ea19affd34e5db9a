using DraneTra.ClientLibrary.API.v0.Constants;
using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs
{
    /// <summary>
    /// Log entry read back from the server. It identifies the barrel by LockSystemId and
    /// LockBarrelIndex, and these stay set even when the nested Lock, LockBarrel or AccessRight is
    /// null because the related item no longer exists. Email is also carried at the top level, so
    /// it can be read without the nested User. Code that shows an entry should check each nested
    /// object for null before using it. The nested types are smaller copies that hold only the
    /// fields a log needs.
    /// </summary>
    public class LockAccessLogDto
    {
        /// <summary>
        /// Primary key.
        /// </summary>
        public int LockAccessLogId { get; set; }

        /// <summary>
        /// Timespan when the action was taken on the lock barrel.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Action taken on the lock barrel.
        /// </summary>
        public LockAccessAction Action { get; set; }

        /// <summary>
        ///     Email of the user associated with the log entry.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// SystemId of the lock around the lock barrel.
        /// </summary>
        public byte[] LockSystemId { get; set; }

        /// <summary>
        /// Index of the lock barrel.
        /// </summary>
        public byte LockBarrelIndex { get; set; }

        /// <summary>
        /// Id of the device used to open the barrel (normally an Android or IOS phone).
        /// </summary>
        public byte[] DeviceId { get; set; }

        /// <summary>
        /// User associated with the log entry.
        /// </summary>
        public UserDto User { get; set; }

        /// <summary>
        ///     Lock associated with the log entry.
        ///     Can be <c>null</c> if lock is no longer available.
        /// </summary>
        public LockDto Lock { get; set; }

        /// <summary>
        ///     Lock barrel associated with the log entry.
        ///     Can be <c>null</c> if lock barrel is no longer available.
        /// </summary>
        public LockBarrelDto LockBarrel { get; set; }

        /// <summary>
        ///     Access right associated with the log entry.
        ///     Can be <c>null</c> if no access was involved (e.g. barrel was opened mechanically) or 
        ///     access right is no longer available.
        /// </summary>
        public AccessRightDto AccessRight { get; set; }

        /// <summary>
        ///     Organisation attached to the log entry.
        /// </summary>
        public OrganisationDto Organisation { get; set; }

        /// <summary>
        ///     User DTO.
        /// </summary>
        public class UserDto
        {
            /// <summary>
            ///     Id of the user.
            /// </summary>
            public int UserId { get; set; }

            /// <summary>
            ///     Email of the user.
            /// </summary>
            public string Email { get; set; }

            /// <summary>
            ///     First name of the user.
            /// </summary>
            public string FirstName { get; set; }

            /// <summary>
            ///     Last name of the user.
            /// </summary>
            public string LastName { get; set; }
        }


        /// <summary>
        ///     Lock barrel DTO.
        /// </summary>
        public class LockBarrelDto
        {
            /// <summary>
            ///     Lock barrel Id (primary key).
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
        }

        /// <summary>
        ///     Lock DTO.
        /// </summary>
        public class LockDto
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
            ///     System identifier of the lock (needed to validate the LockAccessKey).
            /// </summary>
            public byte[] SystemId { get; set; }
        }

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
        ///     Access right DTO.
        /// </summary>
        public class AccessRightDto
        {
            /// <summary>
            ///     Id of the access right.
            /// </summary>
            public int AccessRightId { get; set; }

            /// <summary>
            ///     Name of the access right.
            /// </summary>
            public string Name { get; set; }
        }
        
    }
}
