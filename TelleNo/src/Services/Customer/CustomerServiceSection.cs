/*
 * Configuration section that holds a defaultProvider name, "SqlCustomerProvider" unless set, and a
 * collection of provider settings.
 */
using System;
using System.Configuration;

namespace TelleNo.Services.Customer
{
	class CustomerServiceSection : ConfigurationSection
	{
		/// <summary>
		/// The validator rejects an empty defaultProvider value.
		/// </summary>
		[StringValidator(MinLength = 1)]
		[ConfigurationProperty("defaultProvider", DefaultValue = "SqlCustomerProvider")]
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

		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				return (ProviderSettingsCollection)base["providers"];
			}
		}
	}
}
