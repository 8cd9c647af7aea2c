/*
 * Reads a configuration section that holds a providers collection and the name of the default
 * provider, which falls back to SqlOrderProvider when the attribute is absent.
 */
using System;
using System.Configuration;

namespace TelleNo.Services.Orders
{
    internal class OrdersServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection) this["providers"]; }
        }

        /// <summary>
        /// The validator rejects an empty provider name.
        /// </summary>
        [ConfigurationProperty("defaultProvider", DefaultValue = "SqlOrderProvider"),
         StringValidator(MinLength = 1)]
        public String DefaultProvider
        {
            get { return Convert.ToString(this["defaultProvider"]); }

            set { this["defaultProvider"] = value; }
        }
    }
}
