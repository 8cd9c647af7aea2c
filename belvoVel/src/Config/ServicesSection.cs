/*
 * Configuration section that names a default provider for the messaging, security, logging and
 * work-flow services and holds a provider settings collection for each of those four services.
 */
using System;
using System.Configuration;

namespace belvoVel.Config
{
    public class ServicesSection : ConfigurationSection
    {
        /// <summary>
        /// IsRequired makes loading the section fail with a configuration error when the attribute
        /// is absent; the getter's Convert.ToString returns an empty string for a null value.
        /// </summary>
        [ConfigurationProperty("defaultMessagingProvider", IsRequired = true)]
        public string DefaultMessagingProvider
        {
            get
            {
                return Convert.ToString(this["defaultMessagingProvider"]);
            }
            set
            {
                this["defaultMessagingProvider"] = value;
            }
        }

        [ConfigurationProperty("defaultSecurityProvider", IsRequired = true)]
        public string DefaultSecurityProvider
        {
            get
            {
                return Convert.ToString(this["defaultSecurityProvider"]);
            }
            set
            {
                this["defaultSecurityProvider"] = value;
            }
        }

        [ConfigurationProperty("defaultLoggingProvider", IsRequired = true)]
        public string DefaultLoggingProvider
        {
            get
            {
                return Convert.ToString(this["defaultLoggingProvider"]);
            }
            set
            {
                this["defaultLoggingProvider"] = value;
            }
        }

        /// <summary>
        /// The configuration system runs ServiceSettingsValidation over this collection; the getter
        /// casts the stored element without a null check.
        /// </summary>
        [ConfigurationProperty("messagingProviders")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection MessagingProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["messagingProviders"];
            }
        }

        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        [ConfigurationProperty("workFlowProviders")]
        public ProviderSettingsCollection WorkFlowProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["workFlowProviders"];
            }
        }

        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        [ConfigurationProperty("securityProviders")]
        public ProviderSettingsCollection SecurityProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["securityProviders"];
            }
        }

        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        [ConfigurationProperty("loggingProviders")]
        public ProviderSettingsCollection LoggingProviders
        {
            get
            {
                return (ProviderSettingsCollection)this["loggingProviders"];
            }
        }

        /// <summary>
        /// The indexer key must match the attribute name exactly, because the getter and the setter
        /// both look the value up by that string.
        /// </summary>
        [ConfigurationProperty("defaultWorkFlowProvider", IsRequired = true)]
        public string DefaultWorkFlowProvider
        {
            get
            {
                return Convert.ToString(this["defaultWorkFlowProvider"]);
            }
            set
            {
                this["defaultWorkFlowProvider"] = value;
            }
        }

    }
}
