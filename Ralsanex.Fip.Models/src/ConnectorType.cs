/*
 * Names the connector kinds: none, three captures or four captures.
 */
namespace Ralsanex.Fip.Models
{
    public enum ConnectorType
    {
        None,
        ThreeCaptures,
        FourCaptures
    }
}
