/*
 * Keeps settings as string values in the Xamarin.Forms application property store. Every write
 * starts saving the store and publishes an OnCurrentSettingUpdates message that names the changed
 * key. A read of a missing key gives an empty string. When the service is built it gives the power
 * unit a default of the dBm resource string if none is stored yet. The store must already exist at
 * that point, because Application.Current is used inside the constructor.
 */
using System;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Xamarin.Forms;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Resources;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class AppSettingsService : IAppSettingsService
    {
        private readonly IMessageHub messageHub;

        public AppSettingsService(IMessageHub messageHub)
        {
            // The hub has to be assigned before the defaults are seeded, because
            // SetAppServiceProperty publishes through it.
            this.messageHub = messageHub;
            SetDefaultAppSettings();
        }

        private void SetDefaultAppSettings()
        {
            var powerUnit = GetAppServiceProperty(AppSettingsResources.PROPERTY_POWER_UNIT);
            // A missing key also reads as empty, so both a first run and a stored empty value get
            // the default.
            if (string.IsNullOrEmpty(powerUnit))
            {
                SetAppServiceProperty(AppSettingsResources.PROPERTY_POWER_UNIT, Resources.Resources.dBmUnit);
            }
        }

        public void SetAppServiceProperty(string propertyName, string value)
        {
            Application.Current.Properties[propertyName] = value;
            // The save is started but not awaited, so the message below can go out before the
            // store has been written.
            var task = Application.Current.SavePropertiesAsync();
            messageHub.Publish(new OnCurrentSettingUpdates { PropertyName = propertyName});

        }

        public string GetAppServiceProperty(string propertyName)
        {
            var value = string.Empty;
            // A missing key falls through and returns string.Empty. Convert.ToString turns a
            // stored null into an empty string too.
            if (Application.Current.Properties.ContainsKey(propertyName))
            {
                value = Convert.ToString(Application.Current.Properties[propertyName]);
            }

            return value;
        }
    }
}
