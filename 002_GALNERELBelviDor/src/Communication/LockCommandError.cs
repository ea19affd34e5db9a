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
        IsNotInitialized = 9
    }
}
