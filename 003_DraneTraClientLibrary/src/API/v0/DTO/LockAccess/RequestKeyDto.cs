using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.LockAccess
{
    /// <summary>
    /// Request for a key to one barrel. SecondsFromUtc is a double, so an offset of two hours east
    /// of UTC is sent as 7200. A null AccessRightId leaves the access right unnamed.
    /// </summary>
    public class RequestKeyDto
    {
        /// <summary>
        ///     Identifier of a access right (server-side version).
        /// </summary>
        public int? AccessRightId { get; set; }

        /// <summary>
        ///     System identifier of the lock the key is requested for.
        /// </summary>
        public byte[] LockSystemId { get; set; }

        /// <summary>
        /// Index of the barrel to unlock.
        /// </summary>
        public byte LockBarrelIndex { get; set; }

        /// <summary>
        ///     The time offset from the time UTC, to adjust the server time to
        ///     the local time used to calculate the needed codes.
        /// </summary>
        public double SecondsFromUtc { get; set; }
    }
}
