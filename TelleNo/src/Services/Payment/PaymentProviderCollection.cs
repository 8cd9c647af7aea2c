using System;
using System.Configuration.Provider;

namespace TelleNo.Services.Payment
{
	public class PaymentProviderCollection : ProviderCollection
	{
		#region Properties

		/// <summary>
		/// Returns the PaymentProvider, if it exists, based on its string name.
		/// </summary>
		/// <param name="name">The friendly name of the instance.</param>
		/// <returns></returns>
		public new PaymentProvider this[string name] {
			// An unknown name gives null here, so callers must check before use.
			get { return (PaymentProvider)base[name]; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Customized Add method which checks the provider type before adding
		/// to the collection. Throws exceptions under a few circumstances.
		/// </summary>
		/// <param name="provider">The PaymentProvider instance to add.</param>
		public override void Add(ProviderBase provider)
		{
			if (provider == null)
				throw new ArgumentNullException("provider");

			// Only payment providers get in, so the cast in the indexer cannot fail.
			if (!(provider is PaymentProvider))
				throw new ArgumentException("Invalid provider type", "provider");

			base.Add(provider);
		}

		#endregion
	}
}
