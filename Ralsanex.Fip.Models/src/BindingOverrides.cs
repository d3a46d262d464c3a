using System;
using System.Collections.Generic;

namespace Ralsanex.Fip.Models
{
    /// <summary>
    /// Implementations the host application puts in place of the defaults when the FIP API binds its
    /// services.
    /// </summary>
    public class BindingOverrides
    {
        public Type UserMessageHandler { get; private set; }

        public Type SettingsService { get; private set; }

        public Type PreferencesRepository { get; private set; }

        public bool UseReadonlyIdentificationFields { get; set; }

        public void AddUserMessageHandler<T>()
        {
            UserMessageHandler = typeof(T);
        }

        public void AddSettingsService<T>()
        {
            SettingsService = typeof(T);
        }

        public void AddPreferencesRepository<T>()
        {
            PreferencesRepository = typeof(T);
        }
    }
}
