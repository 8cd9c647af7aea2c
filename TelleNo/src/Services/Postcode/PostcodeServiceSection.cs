/*
 * Maps a config section holding a providers list and the name of the default provider. That name
 * must be at least one character long and falls back to a built-in name when omitted.
 */
using System;
using System.Configuration;

namespace TelleNo.Services.Postcode
{
    class PostcodeServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        { get { return (ProviderSettingsCollection)this["providers"]; } }

        [StringValidator(MinLength = 1)]
        [ConfigurationProperty("defaultProvider", DefaultValue = "Postcodes4uPostcodeProvider")]
        public string DefaultProvider
        {
            get { return Convert.ToString(this["defaultProvider"]); }
            set { this["defaultProvider"] = value; }
        }
    }
}
