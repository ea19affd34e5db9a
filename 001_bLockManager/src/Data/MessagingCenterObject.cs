namespace bLockManager.Data
{
    /// <summary>
    /// Sender of the "Import" message: tells the sign-in page whether an invitation file was
    /// imported.
    /// </summary>
    public class MessagingCenterObject
    {
        public bool success;
    }
}
