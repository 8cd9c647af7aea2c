/*
 * Declares a configuration section with a providers collection and a default provider name, both
 * read through the base indexer under the keys their ConfigurationProperty attributes declare.
 */
using System;
using System.Configuration;
using TelleNo.Config;

namespace TelleNo.Services.Inventory
{
    class InventoryServiceSection : ConfigurationSection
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
        /// An absent attribute yields "SqlInventoryProvider"; an empty value fails the
        /// StringValidator.
        /// </summary>
        [ConfigurationProperty("defaultProvider", DefaultValue = "SqlInventoryProvider")]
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
