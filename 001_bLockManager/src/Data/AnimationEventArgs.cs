using System;

namespace bLockManager.Data
{
    public class AnimationEventArgs
    {
        public String message;
        public int? duration;

        /// <summary>
        /// Leaves duration null, so no length is passed on.
        /// </summary>
        public AnimationEventArgs(String m)
        {
            message = m;
        }
        
        public AnimationEventArgs(String m, int? d)
        {
            message = m;
            duration = d;
        }
    }
}
