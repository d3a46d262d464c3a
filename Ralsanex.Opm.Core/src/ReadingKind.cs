namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// kind of power reading
    /// </summary>
    public enum ReadingKind
    {
        /// <summary>
        /// live reading
        /// </summary>
        Live,

        /// <summary>
        /// min hold reading
        /// </summary>
        Min,

        /// <summary>
        /// max hold reading
        /// </summary>
        Max,

        /// <summary>
        /// hold reading
        /// </summary>
        Hold
    }
}
