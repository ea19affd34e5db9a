using System;

namespace DraneTra.ClientLibrary.API.v0.DTO.Logs
{
    /// <summary>
    ///     Transport object containing information about a log entry.
    /// </summary>
    public class LogDto
    {
        /// <summary>
        ///     Identifier of the log entry.
        ///     Primary key.
        /// </summary>
        public int LogId { get; set; }

        /// <summary>
        ///     Timestamp at which the log event occurred.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        ///     Severity (Debug, Info, Error) attribute of the log entry.
        /// </summary>
        public ushort LogLevel { get; set; }

        /// <summary>
        ///     Semantic (User is not allowed to perform this action)
        ///     attribute of the log entry.
        /// </summary>
        public ushort LogType { get; set; }

        /// <summary>
        ///     The message written to the log entry.
        ///     The message is localized as much as possible.
        /// </summary>
        public string LocalizedMessage { get; set; }

        /// <summary>
        ///     The string value of the parameter 1 that caused this log entry to be written.
        /// </summary>
        public string Param1 { get; set; }

        /// <summary>
        ///     The key associated with parameter 1. This is useful for retrieving the localized version of the value of parameter 1.
        /// </summary>
        public string Param1Key { get; set; }

        /// <summary>
        ///     The string value of the parameter 2 that caused this log entry to be written.
        /// </summary>
        public string Param2 { get; set; }

        /// <summary>
        ///     The key associated with parameter 2. This is useful for retrieving the localized version of the value of parameter 2.
        /// </summary>
        public string Param2Key { get; set; }

        /// <summary>
        ///     The string value of the parameter 3 that caused this log entry to be written.
        /// </summary>
        public string Param3 { get; set; }

        /// <summary>
        ///     The key associated with parameter 3. This is useful for retrieving the localized version of the value of parameter 3.
        /// </summary>
        public string Param3Key { get; set; }

        /// <summary>
        ///     The string value of the parameter 4 that caused this log entry to be written.
        /// </summary>
        public string Param4 { get; set; }

        /// <summary>
        ///     The key associated with parameter 4. This is useful for retrieving the localized version of the value of parameter 4.
        /// </summary>
        public string Param4Key { get; set; }

        /// <summary>
        ///     The string value of the parameter 5 that caused this log entry to be written.
        /// </summary>
        public string Param5 { get; set; }

        /// <summary>
        ///     The key associated with parameter 5. This is useful for retrieving the localized version of the value of parameter 5.
        /// </summary>
        public string Param5Key { get; set; }
    }
}
