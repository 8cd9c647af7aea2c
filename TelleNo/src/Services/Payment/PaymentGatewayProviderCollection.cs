using System;
using System.Configuration.Provider;

namespace TelleNo.Services.Payment
{
	public class PaymentGatewayProviderCollection : ProviderCollection
	{
		#region Properties

		/// <summary>
		/// Returns the PaymentGatewayProvider, if it exists, based on its string name.
		/// </summary>
		/// <param name="name">The friendly name of the instance.</param>
		/// <returns></returns>
		public new PaymentGatewayProvider this[string name] {
			// A name not in the collection gives null here, so callers must check for null before
			// use.
			get { return (PaymentGatewayProvider)base[name]; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Customized Add method which checks the provider type before adding
		/// to the collection. Throws exceptions under a few circumstances.
		/// </summary>
		/// <param name="provider">The PaymentGatewayProvider instance to add.</param>
		public override void Add(ProviderBase provider)
		{
			if (provider == null)
				throw new ArgumentNullException("provider");

			// Only gateway providers get in, so the cast in the indexer cannot fail.
			if (!(provider is PaymentGatewayProvider))
				throw new ArgumentException("Invalid provider type", "provider");

			base.Add(provider);
		}

		#endregion
	}
}
