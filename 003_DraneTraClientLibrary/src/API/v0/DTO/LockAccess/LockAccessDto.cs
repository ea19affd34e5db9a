namespace DraneTra.ClientLibrary.API.v0.DTO.LockAccess
{
    /// <summary>
    ///     Transport object containing a lock access dow, including time definition and key.
    /// </summary>
    public class LockAccessDto
    {
        /// <summary>
        ///     Identifier of a access right for this week all weekly access right must share.
        /// </summary>
        public int AccessRightId { get; set; }

        /// <summary>
        /// The offline part of the key.
        /// </summary>
        public byte[] SetParametersCommand { get; set; }

        /// <summary>
        /// The online part of the key.
        /// </summary>
        public byte[] UnlockCommand { get; set; }
    }
}
