using Ralsanex.Fip.Models;

namespace Ralsanex.Fip.Extensions
{
    public static class ConnectorTypeExtensions
    {
        /// <summary>
        /// Multi-fibre connectors are the ones captured in several parts.
        /// </summary>
        public static bool IsMf(this ConnectorType connectorType)
        {
            return connectorType == ConnectorType.ThreeCaptures || connectorType == ConnectorType.FourCaptures;
        }

        public static bool IsThreeCapture(this ConnectorType connectorType)
        {
            return connectorType == ConnectorType.ThreeCaptures;
        }
    }
}
