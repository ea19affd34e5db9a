namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Represents possible command errors.
    /// </summary>
    public enum LockCommandError
    {
        /// <summary>
        /// Represents no error.
        /// </summary>
        None = 0,
        /// <summary>
        /// Represents the status flag <see cref="LockStatuses.Blocked"/>.
        /// </summary>
        IsBlockedResponse = 1,
        /// <summary>
        /// Represents the status flag <see cref="LockStatuses.Error"/>.
        /// </summary>
        ErrorResponse = 2,
        /// <summary>
        /// Represents a mismatching response ID.
        /// </summary>
        ResponseIdMismatch = 3,
        /// <summary>
        /// Represents an exception that was thrown while sending the command.
        /// </summary>
        Exception = 4,
        /// <summary>
        /// Represents an invalid response.
        /// </summary>
        InvalidResponse = 5,
        /// <summary>
        /// Represents an error when the communication interface is busy.
        /// </summary>
        IsBusy = 6,
        /// <summary>
        /// Represents an error when the communication interface is disposed.
        /// </summary>
        IsDisposed = 7,
        /// <summary>
        /// Represents an error when the communication with the lock failed.
        /// </summary>
        CommunicationFailed = 8,
        /// <summary>
        /// Represents an error when the communication interface is not initialized.
        /// </summary>
        IsNotInitialized = 9,
        /// <summary>
        /// Represents no error; the name the Bluetooth interface uses for <see cref="None"/>.
        /// </summary>
        NoError = None,
        /// <summary>
        /// Represents an error when the lock's Bluetooth service or its characteristics are not available.
        /// </summary>
        BLEServiceNotAvailable = 10,
        /// <summary>
        /// Represents an error when the Bluetooth interface is busy with another command.
        /// </summary>
        BLEIsBusy = 11,
        /// <summary>
        /// Represents an error when the lock's status or response could not be read.
        /// </summary>
        BLEStatusClosed = 12,
        /// <summary>
        /// Represents an error when the lock is being serviced.
        /// </summary>
        BLEIsServicing = 13,
        /// <summary>
        /// Represents an unexpected error of the Bluetooth interface.
        /// </summary>
        BLEUnknownError = 14,
        /// <summary>
        /// Represents a response counter that does not answer the command sent.
        /// </summary>
        BLEWriteResponseCounterNotIncremented = 15,
        /// <summary>
        /// Represents a command the lock reported as failed.
        /// </summary>
        BLECommunicationError = 16
    }
}
