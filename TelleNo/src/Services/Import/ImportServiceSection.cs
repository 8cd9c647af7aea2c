/*
 * Maps a configuration section holding a collection of provider settings and the name of the
 * default provider, both read and written through the ConfigurationSection indexer by their
 * attribute names.
 */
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
                // The indexer key must match the attribute name declared above.
                return (ProviderSettingsCollection)base["providers"];
            }
        }

        /// <summary>
        /// Defaults to "CskImportProvider" and must not be empty.
        /// </summary>
        [ConfigurationProperty("defaultProvider", DefaultValue = "CskImportProvider")]
        [StringValidator(MinLength = 1)]
        public string DefaultProvider
        {
            get
            {
                // Convert.ToString turns a null value into an empty string rather than returning
                // null.
                return Convert.ToString(base["defaultProvider"]);
            }
            set { base["defaultProvider"] = value; }
        }
    }
}
