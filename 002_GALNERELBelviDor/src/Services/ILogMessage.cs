using System;
using System.ComponentModel;

namespace GALNEREL.BelviDor.Services
{
    /// <summary>
    /// Defines members for a log message.
    /// </summary>
    public interface ILogMessage : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the timestamp of the log message.
        /// </summary>
        DateTime Timestamp { get; }
        /// <summary>
        /// Gets the log level of the log message.
        /// </summary>
        LogLevel LogLevel { get; }
        /// <summary>
        /// Gets the log message.
        /// </summary>
        string Message { get; }
        /// <summary>
        /// Gets the log message type.
        /// </summary>
        string MessageType { get; }
    }
}
