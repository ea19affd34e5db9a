namespace DraneTra.ClientLibrary
{
    /// <summary>
    ///     Representation of the direction part of an order by statement.
    /// </summary>
    public enum OrderByDirection
    {
        /// <summary>
        ///     Ascending ordering.
        /// </summary>
        Ascending,

        /// <summary>
        ///     Descending ordering.
        /// </summary>
        Descending
    }
}
