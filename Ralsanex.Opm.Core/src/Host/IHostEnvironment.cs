namespace Ralsanex.Opm.Core.Host
{
    /// <summary>
    /// Supplied by the host platform to give a writable cache location.
    /// </summary>
    public interface IHostEnvironment
    {
        /// <summary>
        /// where PX1 downloads non-volatile caches
        /// </summary>
        string CacheFilesDirectory { get; }
    }
}
