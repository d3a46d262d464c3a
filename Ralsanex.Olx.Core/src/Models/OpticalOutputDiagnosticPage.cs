/*
 * Pages of the optical output diagnostic, numbered 1 to 4 in order.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum OpticalOutputDiagnosticPage
    {
        SelectConnectorType = 1,
        ConnectTestCord = 2,
        ConnectorTest = 3,
        Result = 4
    }
}
