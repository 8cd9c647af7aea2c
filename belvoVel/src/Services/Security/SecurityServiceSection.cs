/*
 * Describes a security configuration section that holds provider settings and the default provider
 * name.
 */
using System;
using System.Configuration;

namespace belvoVel.Services.Security
{
    class SecurityServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        /// <summary>
        /// Empty names fail validation, and an absent attribute falls back to the fixed default
        /// name.
        /// </summary>
        [StringValidator(MinLength = 1)]
        [ConfigurationProperty("defaultProvider", DefaultValue = "UmbracoSecurityProvider")]
        public string DefaultProvider
        {
            get
            {
                return Convert.ToString(base["defaultProvider"]);
            }
            set
            {
                base["defaultProvider"] = value;
            }
        }


    }
}
