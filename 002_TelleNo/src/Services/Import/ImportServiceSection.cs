using System;
using System.Configuration;
using TelleNo.Config;

namespace TelleNo.Services.Import
{
    class ImportServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get 
            {
                return (ProviderSettingsCollection)base["providers"];
            }
        }

        /// <summary>
        /// Has no default value and must not be empty when set.
        /// </summary>
        [ConfigurationProperty("defaultProvider")]
        [StringValidator(MinLength = 1)]
        public string DefaultProvider
        {
            get
            {
                return Convert.ToString(base["defaultProvider"]);
            }
            set { base["defaultProvider"] = value; }
        }
    }
}
