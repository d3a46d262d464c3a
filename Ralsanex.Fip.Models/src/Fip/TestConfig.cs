/*
 * Declares what a test configuration exposes, a name and a connector type, along with enums whose
 * only member is None.
 */
namespace Ralsanex.Fip.Models.Fip
{
    public interface ITestConfig
    {
        string Name { get; }

        ConnectorType Connector { get; }
    }

    public enum ConnectorSubType
    {
        None
    }

    public enum Tip
    {
        None
    }

    public enum FiberArrangement
    {
        None
    }

    public enum Polarity
    {
        None
    }
}
