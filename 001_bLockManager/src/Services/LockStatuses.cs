using System;

namespace bLockManager.Services
{
    /// <summary>
    /// Flags of the lock's Bluetooth status characteristic (its second byte). Declared in this
    /// namespace so that BleCommunicationService reads these, not the protocol's response flags
    /// of the same name in GALNEREL.BelviDor.Communication.
    /// </summary>
    [Flags]
    public enum LockStatuses : byte
    {
        /// <summary>
        /// A part of the answer waits on the response characteristic.
        /// </summary>
        DataReady = 0x01,
        /// <summary>
        /// The lock refused or could not carry out the command.
        /// </summary>
        Failed = 0x02,
        /// <summary>
        /// The lock is still working on a command.
        /// </summary>
        IsBusy = 0x04,
        /// <summary>
        /// The lock is being serviced and takes no commands.
        /// </summary>
        IsServicing = 0x08,
    }
}
