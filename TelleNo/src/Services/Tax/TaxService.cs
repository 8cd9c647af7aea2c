/*
 * Resolves a tax provider from a mapped configuration file and routes tax-rate lookups and order
 * tax application to it. TaxService builds every configured provider once. It does this under a
 * lock and only after a licence check passes, then keeps the default provider in static fields
 * shared by all callers. Its public methods and the TaxXSLTService wrappers all go through
 * Provider(), so the first call of any of them triggers loading.
 */
using System;
using TelleNo.Models;
using belvoVel.Services;

namespace TelleNo.Services.Tax
{
    using System.Configuration.Provider;
    using System.Configuration;

    /// <summary>
    /// Holds the providers built by LoadProviders; it adds no members, so lookups by name return
    /// ProviderBase and callers cast the result.
    /// </summary>
    public class TaxProviderCollection : ProviderCollection
    {
    }


    /// <summary>
    /// This is a service layer for interfacing with Tax Providers.  This layer exposes all required resources
    /// that are needed to utilize a tax interface.  The end results are that we can change and plugin any
    /// implementation or modify the TaxService without having to modifiy any services or Tax tool display
    /// methods.
    /// </summary>
    public class TaxService
    {
        /// <summary>
        /// Stays null until LoadProviders succeeds, so a failed load is retried on the next call;
        /// the lock below makes the first successful load happen once.
        /// </summary>
        private static TaxProvider _provider = null;
        private static TaxProviderCollection _providers = null;
        private static object _lock = new object();

        #region Gateway

        internal static TaxProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// Gives null rather than throwing when no configured provider has that name.
        /// </summary>
        internal static TaxProvider Provider(string providerName)
        {
            LoadProviders();

            return (TaxProvider)_providers[providerName];
        }

        internal static TaxProviderCollection Providers()
        {
            LoadProviders();

            return _providers;
        }

        private static TaxServiceSection sec;

        private static void LoadProviders()
        {
            // Fast path: once the default provider is set, no licence check or lock is needed.
            if (_provider == null)
            {

                // The licence is checked on every call until loading succeeds, and a failed check
                // throws before any configuration is read.
                if (Licensing.Validate())
                {
                    lock (_lock)
                    {
                        // Checked again inside the lock because another thread may have finished
                        // loading while this one waited.
                        if (_provider == null)
                        {
                            var fileMap = new System.Configuration.ExeConfigurationFileMap();
                            // MapPath goes through HttpContext.Current, which is only set during a
                            // request, so the first call must come from request code.
                            fileMap.ExeConfigFilename = System.Web.HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
                            var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                            var group = configuration.GetSectionGroup("elvavelCommerce");
                            var eCommerceSection = (Config.ServicesSection) group.Sections["services"];

                            // Load registered providers and point _provider to the default provider
                            _providers = new TaxProviderCollection();

                            // Creates every provider listed in the section, each of which must
                            // derive from TaxProvider, and adds it to the new collection.
                            System.Web.Configuration.ProvidersHelper.InstantiateProviders(eCommerceSection.TaxProviders, _providers, typeof(TaxProvider));
                            // _providers is assigned before _provider, so whenever the fast path
                            // sees a provider the collection is already in place.
                            _provider = (TaxProvider)_providers[eCommerceSection.DefaultTaxProvider];

                            // A default name that matches no registered provider leaves _provider
                            // null, which is reported here instead of surfacing later as a null
                            // reference.
                            if (_provider == null)
                                throw new InvalidOperationException(TelleNo.Messages.TaxProviderInstantiationError);
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }

        #endregion

        public static decimal GetTaxRate(string countryCode, string county)
        {
            return Provider().GetTaxRate(countryCode, county);
        }

        public static decimal GetTaxRate(string countryCode, string county, ProviderArguments args)
        {
            return Provider().GetTaxRate(countryCode, county, args);
        }


        public static Models.Order ApplyTax(Models.Order order)
        {
            return Provider().ApplyTax(order);
        }


        public static Models.Order ApplyTax(Models.Order order, ProviderArguments args)
        {
            return Provider().ApplyTax(order, args);
        }
    }


    /// <summary>
    /// Repeats TaxService's public methods one for one, forwarding each call unchanged.
    /// </summary>
    public class TaxXSLTService
    {
        public static decimal GetTaxRate(string countryCode, string county)
        {
            return TaxService.GetTaxRate(countryCode, county);
        }

        public static decimal GetTaxRate(string countryCode, string county, ProviderArguments args)
        {
            return TaxService.GetTaxRate(countryCode, county, args);
        }


        public static Models.Order ApplyTax(Models.Order order)
        {
            return TaxService.ApplyTax(order);
        }


        public static Models.Order ApplyTax(Models.Order order, ProviderArguments args)
        {
            return TaxService.ApplyTax(order, args);
        }
    }


    /// <summary>
    /// ConfigurationSection for services
    /// </summary>
    class TaxServiceSection : ConfigurationSection
    {
        /// <summary>
        /// Providers collection
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }


        /// <summary>
        /// Default provider
        /// </summary>
        [StringValidator(MinLength = 1), 
			ConfigurationProperty("defaultProvider", DefaultValue = "SimpleFlatRateTaxProvider")]
        public string DefaultProvider
        {
            // Reads the configured name and falls back to SimpleFlatRateTaxProvider when the
            // attribute is absent; the validator rejects an empty name.
            get { return Convert.ToString(base["defaultProvider"]); }
            set { base["defaultProvider"] = value; }
        }
    }


}
