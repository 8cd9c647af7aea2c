/*
 * Lazily builds, once, the collection of payment gateway providers declared in the services config
 * section and hands out providers from it by name. Both accessors call LoadProviders first, so
 * callers never see an unbuilt collection.
 */
using System.Configuration.Provider;
using TelleNo.Config;
using System.Web.Configuration;

namespace TelleNo.Services.Payment
{
    class PaymentGatewayService
    {
        static PaymentGatewayProviderCollection _providers = null;
        static object _lock = new object();

        /// <summary>
        /// A name not present in the collection yields null rather than throwing.
        /// </summary>
        internal static PaymentGatewayProvider Provider(string providerName) {
            LoadProviders();
            return _providers[providerName];
        }

        /// <summary>
        /// Return the PaymentGatewayProvider collection
        /// </summary>
        /// <returns></returns>
        internal static PaymentGatewayProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        /// <summary>
        /// Loads all the providers from the config file
        /// </summary>
        private static void LoadProviders()
        {
            //avoid having to lock the thread every request
            if (_providers == null)
            {
                //lock for thread-safety
                lock (_lock)
                {
                    // Checked again inside the lock, because another thread may have finished
                    // loading while this one waited.
                    if (_providers == null)
                    {
                        ServicesSection section = ProviderUtils.GetServiceSection();

                        PaymentGatewayProviderCollection providers = new PaymentGatewayProviderCollection();

                        ProvidersHelper.InstantiateProviders(section.PaymentGatewayProviders,
                            providers, typeof(PaymentGatewayProvider));

                        // Published only after every provider is instantiated, so threads that
                        // skip the lock never see a partial collection.
                        _providers = providers;

                        if (_providers == null) { throw new ProviderException("Unable to load PaymentGatewayProviders"); }
                    }
                }
            }
        }
    }
}
