/*
 * Which OLX measurement view is shown: measure, link details or element details.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum OlxMeasurementState
    {
        Measure,
        LinkDetails,
        ElementDetails
    }
}
