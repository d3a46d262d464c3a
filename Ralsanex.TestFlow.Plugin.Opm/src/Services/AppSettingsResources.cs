/*
 * Holds the application-property key under which the chosen power unit is stored.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    public class AppSettingsResources
    {
        public const string PROPERTY_POWER_UNIT = "CurrentPowerUnit";
    }
}
