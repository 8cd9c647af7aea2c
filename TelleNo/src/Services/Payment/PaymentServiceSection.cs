/*
 * Configuration section holding a provider list, a credit-card acceptance flag that defaults to
 * true, and a default provider name. Each property reads or writes the section's stored value
 * under its attribute key.
 */
using System;
using System.Configuration;

namespace TelleNo.Services.Payment
{
	/// <summary>
	/// The get/set section of the payment service bit of the config file
	/// </summary>
	class PaymentServiceSection : ConfigurationSection
	{
		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get { return (ProviderSettingsCollection)base["providers"]; }
		}

        [ConfigurationProperty("acceptCreditCards", DefaultValue=true)]
        public bool AcceptCreditCards
        {
            get { return Convert.ToBoolean(base["acceptCreditCards"]); }
            set { base["acceptCreditCards"] = value; }
        }

        /// <summary>
        /// The validator rejects an empty name, and the default applies when the attribute is
        /// absent.
        /// </summary>
        [StringValidator(MinLength=1)]
        [ConfigurationProperty("defaultProvider", DefaultValue = "PayPalPaymentProvider")]
        public string DefaultProvider {
            get { return Convert.ToString(base["defaultProvider"]); }
            set { base["defaultProvider"] = value; }
        }
	}
}
