using TelleNo.Config;
using System;
using System.Configuration.Provider;
using System.Web.Configuration;

namespace TelleNo.Services.Currency
{
    /// <summary>
    /// This class provides access to the shop's currencies through the default currency provider
    /// </summary>
    public class CurrencyService
    {
        static CurrencyProvider _provider = null;
        static CurrencyProviderCollection _providers = null;
        static object _lock = new object();

        static internal CurrencyProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_provider == null)
            {
                if (Licensing.Validate())
                {
                    lock (_lock)
                    {
                        // Do this again to make sure _provider is still null
                        if (_provider == null)
                        {
                            ServicesSection sec = ProviderUtils.GetServiceSection();

                            _providers = new CurrencyProviderCollection();
                            ProvidersHelper.InstantiateProviders(sec.CurrencyProviders, _providers, typeof(CurrencyProvider));
                            _provider = _providers[sec.DefaultCurrencyProvider] as CurrencyProvider;

                            if (_provider == null)
                            {
                                throw new InvalidOperationException(Messages.CurrencyProviderInstantiationError);
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }

        /// <summary>
        /// Gets the shop's default currency using the default provider
        /// </summary>
        public static Models.Currency GetDefaultCurrency()
        {
            return Provider().GetDefaultCurrency();
        }

        /// <summary>
        /// Gets a currency by its id
        /// </summary>
        public static Models.Currency GetCurrency(int currencyID)
        {
            return Provider().GetCurrency(currencyID);
        }

        /// <summary>
        /// Gets a currency by its ISO code
        /// </summary>
        public static Models.Currency GetCurrencyByIso(string isoCode)
        {
            return Provider().GetCurrencyByIso(isoCode);
        }
    }
}
