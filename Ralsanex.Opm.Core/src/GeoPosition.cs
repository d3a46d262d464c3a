namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Encapsulates latitude and longitude information
    /// </summary>
    public sealed class GeoPosition
    {
        /// <inheritdoc />
        public string Longitude { get; set; }
        /// <inheritdoc />
        public string Latitude { get; set; }
	}
}
