/*
 * Reads a configuration section that lists address providers and names the default one.
 */
using System;
using System.Configuration.Provider;
using System.Configuration;

namespace TelleNo.Services.Address
{
    internal class AddressServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            // Each entry in the providers element gives a provider's name and type.
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        /// <summary>
        /// Falls back to SqlAddressProvider when the attribute is absent; the validator rejects an
        /// empty name.
        /// </summary>
        [StringValidator(MinLength = 1), ConfigurationProperty("defaultProvider", DefaultValue = "SqlAddressProvider")]
        public string DefaultProvider
        {
            get { return Convert.ToString(base["defaultProvider"]); }
            set { base["defaultProvider"] = value; }
        }
    }
}
