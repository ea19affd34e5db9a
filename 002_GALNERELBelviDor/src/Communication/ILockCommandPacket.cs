/*
 * Adds setters to the read-only packet view so that encryptors and factories can rewrite command,
 * flags and payload in place.
 */
using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    public interface ILockCommandPacket : IReadOnlyLockCommandPacket
    {
        new byte Command { get; set; }
        new byte Flags { get; set; }
        new IEnumerable<byte> Data { get; set; }
    }
}
