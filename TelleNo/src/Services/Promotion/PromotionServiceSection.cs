using System.Configuration;
using System.Configuration.Provider;

namespace TelleNo.Services.Promotion
{
	class PromotionServiceSection : ConfigurationSection
	{
		public PromotionServiceSection() {}

		#region Properties

		/// <summary>
		/// Gets the collection of provider settings.
		/// </summary>
		/// <value>The PromotionProviders.</value>
		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			// The key must match the ConfigurationProperty name above, or the lookup fails.
			get { return (ProviderSettingsCollection)base["providers"]; }
		} 

		#endregion Properties
	}
}
