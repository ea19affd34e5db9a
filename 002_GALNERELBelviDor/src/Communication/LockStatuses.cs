using System;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Represents possible lock statuses.
    /// </summary>
    [Flags]
    public enum LockStatuses : byte
    {
        /// <summary>
        /// Specifies whether the lock is busy.
        /// </summary>
        Busy = 0x80,
        /// <summary>
        /// Specifies whether the lock is in blocked state.
        /// </summary>
        Blocked = 0x40,
        /// <summary>
        /// Specifies whether the lock is in error state.
        /// </summary>
        Error = 0x20,
        /// <summary>
        /// Specifies whether there is another response chunk.
        /// </summary>
        More = 0x10,
    }
}
