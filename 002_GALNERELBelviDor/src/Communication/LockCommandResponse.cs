/*
 * Carries the outcome of one lock command: a success flag, an error code that defaults to None, an
 * optional exception and the received bytes, all settable after construction.
 */
using System;
using System.Collections.Generic;

namespace GALNEREL.BelviDor.Communication
{
    public class LockCommandResponse : ILockCommandResponse
    {
        #region Constructors

        /// <summary>
        /// Error and exception are optional, so a successful result needs only the flag and the
        /// data.
        /// </summary>
        public LockCommandResponse(Boolean successful, IReadOnlyList<Byte> receivedData, LockCommandError error = LockCommandError.None, Exception exception = null)
        {
            this.Successful   = successful;
            this.Error        = error;
            this.Exception    = exception;
            this.ReceivedData = receivedData;
        }

        #endregion


        #region ILockCommandResponse Members

        public Boolean Successful { get; set; }

        public LockCommandError Error { get; set; }

        public Exception Exception { get; set; }

        public IReadOnlyList<Byte> ReceivedData { get; set; }

        #endregion
    }
}
