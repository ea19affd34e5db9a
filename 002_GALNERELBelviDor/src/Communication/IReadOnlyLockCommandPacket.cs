using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Defines members for a read-only lock command packet.
    /// </summary>
    public interface IReadOnlyLockCommandPacket
    {
        /// <summary>
        /// Gets the command.
        /// </summary>
        byte Command { get; }
        /// <summary>
        /// Gets the flags.
        /// </summary>
        byte Flags { get; }
        /// <summary>
        /// Gets the data.
        /// </summary>
        IEnumerable<byte> Data { get; }
    }
}
