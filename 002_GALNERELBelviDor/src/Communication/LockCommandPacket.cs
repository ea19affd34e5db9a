/*
 * Holds one command packet as a mutable command byte, flag byte and payload sequence, and exposes
 * the same values read-only through IReadOnlyLockCommandPacket.
 */
using System;
using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    public class LockCommandPacket : ILockCommandPacket, IReadOnlyLockCommandPacket
    {
        #region ILockCommandPacket Members

        public Byte Command { get; set; } = 0;
        public Byte Flags   { get; set; } = 0;
        /// <summary>
        /// Null means no payload; online and offline encryption then pad the command byte alone.
        /// </summary>
        public IEnumerable<Byte> Data { get; set; } = null;

        #endregion

        #region IReadOnlyLockCommandPacket Members

        Byte IReadOnlyLockCommandPacket.Command { get => this.Command; }
        Byte IReadOnlyLockCommandPacket.Flags   { get => this.Flags;   }
        IEnumerable<Byte> IReadOnlyLockCommandPacket.Data { get => this.Data; }

        #endregion
    }
}
