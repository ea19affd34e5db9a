using System;
using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Defines members for a lock command response.
    /// </summary>
    public interface ILockCommandResponse
    {
        /// <summary>
        /// Gets if the command finished without error.
        /// </summary>
        bool Successful { get; }
        /// <summary>
        /// Gets the error that occured.
        /// <see cref="Exception"/> gives better details when the error is refering to <see cref="LockCommandError.Exception"/>.
        /// </summary>
        LockCommandError Error { get; }
        /// <summary>
        /// Gets the exception that was thrown if the error is refering to <see cref="LockCommandError.Exception"/>.
        /// </summary>
        Exception Exception { get; }
        /// <summary>
        /// Gets the received data which may be either encrypted or plain, depending on the <see cref="ILockCommandPacket.Flags"/>.
        /// </summary>
        IReadOnlyList<byte> ReceivedData { get; }
    }
}
