using DraneTra.ClientLibrary.API.v0.Constants;
using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs
{
    /// <summary>
    /// Entry for a new lock access log. The barrel is identified by LockId together with
    /// LockBarrelIndex. Timestamp and AccessRightId are nullable and may be left out.
    /// </summary>
    public class AddLockAccessLogDto
    {
        /// <summary>
        ///     Id of the lock select, primary key.
        /// </summary>
        public int LockId { get; set; }

        /// <summary>
        ///     Index of the lock barrel, including within the lock.
        /// </summary>
        public byte LockBarrelIndex { get; set; }

        /// <summary>
        ///     Definition of the action taken on the lock barrel.
        /// </summary>
        public LockAccessAction Action { get; set; }

        /// <summary>
        ///     Timestamp of the action on the lock barrel.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        ///     Id of the access right associated with this action.
        /// </summary>
        public int? AccessRightId { get; set; }

    }
}
