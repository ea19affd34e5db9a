/*
 * Immutable log entry holding a timestamp, level, text and message type.
 */
using System;
using System.ComponentModel;

namespace GALNEREL.BelviDor.Services
{
    public class LogMessage : ILogMessage, INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves every property at its default: null strings, DateTime's minimum value and the
        /// default LogLevel.
        /// </summary>
        public LogMessage() { }

        public LogMessage(DateTime timestamp, String message, LogLevel logLevel, String messageType)
        {
            this.Timestamp = timestamp;
            this.LogLevel = logLevel;
            this.Message = message;
            this.MessageType = messageType;
        }

        #region ILogMessage Members

        public DateTime Timestamp { get; }

        public LogLevel LogLevel { get; }

        public String Message { get; }

        public String MessageType { get; }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Handlers are discarded on subscribe and nothing raises the event, which fits properties
        /// that never change after construction.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        #endregion
    }
}
