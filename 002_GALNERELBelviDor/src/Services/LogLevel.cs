namespace GALNEREL.BelviDor.Services
{
    /// <summary>
    /// Represents available log levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// The default log level.
        /// </summary>
        Default = 0,
        /// <summary>
        /// The verbose log level.
        /// </summary>
        Verbose = 1,
        /// <summary>
        /// The debug log level.
        /// </summary>
        Debug = 2
    }
}
