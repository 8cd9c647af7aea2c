/*
 * Describes a messaging configuration section that holds a list of provider settings and the name
 * of the default provider.
 */
using System;
using System.Configuration;

namespace belvoVel.Services.Messaging
{
    class MessagingServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        /// <summary>
        /// Empty names fail validation. When the attribute is absent, EmailMessagingProvider is
        /// used.
        /// </summary>
        [StringValidator(MinLength = 1)]
        [ConfigurationProperty("defaultProvider", DefaultValue = "EmailMessagingProvider")]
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
