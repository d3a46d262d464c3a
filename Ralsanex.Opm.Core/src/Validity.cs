namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// validity of a measured value
    /// </summary>
    public enum Validity
    {
        /// <summary>
        /// Valid is the first member, so a default Validity value is Valid.
        /// </summary>
        Valid,
        Overrange,
        Underrange,
        Invalid,
        Unknown
    }
}
