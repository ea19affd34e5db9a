/*
 * Holds a message string and an optional duration as public fields, filled through either
 * constructor.
 */
using System;

namespace bLockManager.Data
{
    public class AnimationEventArgs
    {
        public String message;
        public int? duration;

        /// <summary>
        /// Leaves duration null, which marks that no duration was given.
        /// </summary>
        public AnimationEventArgs(String message)
        {
            this.message = message;
        }
        
        public AnimationEventArgs(String message, int? duration)
        {
            this.message = message;
            this.duration = duration;
        }
    }
}
