namespace GALNEREL.BelviDor.Communication
{
    /// <summary>
    /// Represents commands for the lock.
    /// </summary>
    public enum LockCommand : byte
    {
        /// <summary>
        /// The produce command.
        /// </summary>
        Produce = 1,
        /// <summary>
        /// The configure command.
        /// </summary>
        Configure = 2,
        /// <summary>
        /// The dispose command.
        /// </summary>
        Dispose = 3,
        /// <summary>
        /// The request nonce command.
        /// </summary>
        RequestNonce = 4,
        /// <summary>
        /// The verify nonce command.
        /// </summary>
        VerifyNonce = 5,
        /// <summary>
        /// The unlock command.
        /// </summary>
        Unlock = 6,
        /// <summary>
        /// The get state command.
        /// </summary>
        GetState = 10,
        /// <summary>
        /// The set offline parameters command.
        /// </summary>
        SetOfflineParameters = 11,
        /// <summary>
        /// The get MAC addresses command.
        /// </summary>
        GetMacAddresses = 12,
        /// <summary>
        /// The write update data command.
        /// </summary>
        WriteUpdateData = 13,
        /// <summary>
        /// The read update data command.
        /// </summary>
        ReadUpdateData = 14,
        /// <summary>
        /// The reset command.
        /// </summary>
        Reset = 15
    }
}
