using System;
using System.Collections.Generic;

namespace GALNEREL.BelviDor.Services
{
    /// <summary>
    /// Defines members for a log service.
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Occurs when a new log message was added.
        /// </summary>
        event EventHandler<ILogMessage> MessageAdded;
        /// <summary>
        /// Adds a default log message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        void AddMessage(string message);
        /// <summary>
        /// Adds a log message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="logLevel">
        /// The log level.
        /// </param>
        void AddMessage(string message, LogLevel logLevel);
        /// <summary>
        /// Adds a default log message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="messageType">
        /// The message type.
        /// </param>
        void AddMessage(string message, string messageType);
        /// <summary>
        /// Adds a log message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="logLevel">
        /// The log level.
        /// </param>
        /// <param name="messageType">
        /// The message type.
        /// </param>
        void AddMessage(string message, LogLevel logLevel, string messageType);
        /// <summary>
        /// Gets all log messages.
        /// </summary>
        /// <returns>
        /// All log messages.
        /// </returns>
        List<ILogMessage> GetMessages();
    }
}
