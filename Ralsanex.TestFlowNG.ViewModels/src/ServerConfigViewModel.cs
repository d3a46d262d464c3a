/*
 * Presents the server configuration service to a popup. Configurations lists the names,
 * Configuration reads and switches the service's current configuration by name, and Close pops the
 * popup through the application states.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels
{
    /// <summary>
    /// View model of the server configuration popup: lists the configuration names and switches
    /// the one in use.
    /// </summary>
    public class ServerConfigViewModel : BaseViewModel
    {
        public static readonly string PropertyConfiguration = "Configuration";

        private readonly ServerConfigurationService _configurationService;
        private readonly ApplicationStates _appStates;

        public ServerConfigViewModel(ServerConfigurationService configurationService, ApplicationStates appStates)
        {
            _configurationService = configurationService;
            _appStates = appStates;
        }

        /// <summary>
        /// A new list is built on each read, so it reflects the service's configurations at that
        /// moment.
        /// </summary>
        public IList<string> Configurations => _configurationService.Configurations.Select(c => c.Name).ToList();

        public string Configuration
        {
            get { return _configurationService.Current?.Name; }
            set
            {
                // Matching is by exact name and takes the first match, so of two configurations
                // with one name only the first can be chosen. With names A and B and A current,
                // setting B switches and raises the event, while setting A again or an unknown C
                // does nothing.
                var selected = _configurationService.Configurations.FirstOrDefault(c => c.Name == value);
                if (selected == null || selected == _configurationService.Current)
                    return;
                _configurationService.Current = selected;
                OnPropertyChanged(PropertyConfiguration);
            }
        }

        public void Close()
        {
            _appStates.PopupPopPage();
        }
    }
}
