using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Configuration.Provider;
using TelleNo.Models;
using TelleNo.Services.Address;
using System.Collections;
using System.Web.Configuration;
using TelleNo.Config;


namespace TelleNo.Services.Fulfillment
{
    /// <summary>
    /// This method provides access to fulfillment methods
    /// </summary>
    public static class FulfillmentService
    {

        /// <summary>
        /// Set only through LoadProviders; null until the licence check passes and the configured
        /// default provider has been found.
        /// </summary>
        private static FulfillmentProvider _provider = null;
        private static FulfillmentProviderCollection _providers = null;
        private static object _lock = new object();

        #region class methods

        /// <summary>
        /// Returns an FulfillmentProvider instance
        /// </summary>
        /// <returns></returns>
        internal static FulfillmentProvider Provider()
        {
            // Returns null until Instance, GetOptions or another caller has run LoadProviders,
            // because this accessor does not load anything itself.
            return _provider;
        }

        /// <summary>
        /// Returns the collection of FulfillmentProvider instances
        /// </summary>
        /// <returns></returns>
        internal static FulfillmentProviderCollection Providers()
        {
            // Returns null until LoadProviders has run, for the same reason as Provider.
            return _providers;
        }

        /// <summary>
        /// Loads the default provider immediately - is called when first provider is accessed
        /// </summary>
        internal static FulfillmentProvider Instance()
        {
            // The first call does the licence check and loads the providers; later calls skip
            // straight to the cached default.
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// Double-checked loading: the outer null test skips the lock once loaded, and the inner
        /// test stops a second thread from loading again after waiting on the lock.
        /// </summary>
        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_provider == null)
            {
                // The licence is checked before the lock is taken, and again on every call while
                // _provider stays null.
                if (Licensing.Validate())
                {
                    // Do this again to make sure _provider is still null
                    lock (_lock)
                    {
                        if (_provider == null)
                        {
                            // Get a reference to the <startkit><fulfillment> section
                            ServicesSection section = ProviderUtils.GetServiceSection();

                            // Indexing the default provider's settings throws if the configured
                            // default name has no matching entry, so a bad default fails here
                            // rather than later.
                            string connectionStringName = section.FulfillmentProviders[section.DefaultFulfillmentProvider].Parameters["connectionStringName"];

                            // _providers is assigned before _provider, so any caller that sees a
                            // non-null _provider also sees a filled collection.
                            _providers = new FulfillmentProviderCollection();

                            //ProvidersHelper class provided by MS to help with loading 
                            //Provider model configuration sections.
                            ProvidersHelper.InstantiateProviders(section.FulfillmentProviders, _providers, typeof(FulfillmentProvider));

                            // A null result means no loaded provider carries the configured
                            // default name.
                            _provider = (FulfillmentProvider)_providers[section.DefaultFulfillmentProvider];

                            if (_provider == null)
                                throw new InvalidOperationException(Messages.FulfillmentProviderInstantiationError);
                        }
                    }
                }
                else
                    throw new InvalidOperationException(Messages.LicenseActivationError);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get the ISO 3166 country code for the shipping address
        /// of the provided order. "GB" is returned where
        /// no shipping adderss has been provided.
        /// </summary>
        /// <param name="order">The order information including the shipping address.</param>
        /// <returns></returns>
        private static string GetCountry(Order order)
        {
            // Country stays empty when the stored address has an empty Country, and ApplyShipping
            // then skips charging.
            string country = string.Empty;

            // Need to check both so as not to break existing XSLT
            if (order.ShippingAddress == null)
            {
                country = "GB"; // Default when no ShippingAddress is available.
            }
            else if (order.ShippingAddress.AddressID == 0)
            {
                country = "GB";
            }
            else
            {
                // AddressID 0 is treated the same as no address and falls back to "GB" above, so
                // no lookup is made.
                Models.Address addr = AddressService.GetAddress(order.ShippingAddress.AddressID);
                country = addr.Country; // This is in ISO 3166 format
            }

            return country;
        }

        /// <summary>
        /// Get available shipping options for the customer's basket.
        /// Fulfillment providers do not make use of Shipping Jurisdictions,
        /// but rather use a country field in a package. You can pass in
        /// destinations using Destination.Country (ISO 3166) only.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<FulfillmentOption> GetOptions()
        {
            Order order = Services.Orders.OrderService.GetCurrentCustomerOrder();
            // Checked before the package is built, because every field below reads from the order.
            if (order == null) throw new Exception("No order was found for the current customer.");

            PackageInfo package = new PackageInfo
            {
                CreatedBy           = order.CreatedBy,
                CreatedOn           = order.CreatedOn,
                ModifiedBy          = order.CreatedBy,
                ModifiedOn          = order.CreatedOn,
                PackageInfoID       = 1,
                Weight              = order.ItemsWeight,
                Value               = order.OrderTotal - order.ShippingAmount,
                ToCountryCode       = FulfillmentService.GetShippingZone(GetCountry(order)).ToString(),
                ToZip               = order.ShippingAddress == null ? null : order.ShippingAddress.ZipCode
            };

            // First() throws when the order has no lines, so an empty basket cannot be quoted
            // here.
            decimal maxWidth = order.OrderLines.OrderByDescending(line => line.Width).First().Width;
            // Lines are treated as stacked: the package is as wide as its widest line and as tall
            // as all line heights added together.
            decimal totalHeight = order.OrderLines.Sum(line => line.Height);
            // This sum of line weights is what ends up in package.Weight, replacing the
            // ItemsWeight set above.
            decimal totalWeight = order.OrderLines.Sum(line => line.LineWeight);

            package.Width = maxWidth;
            package.Height = totalHeight;
            package.Weight = totalWeight;

            return GetOptions(package);
        }

        /// <summary>
        /// Get available shipping options for the given orderr.
        /// Fulfillment providers do not make use of Shipping Jurisdictions,
        /// but rather use a country field in a package. You can pass in
        /// destinations using Destination.Country (ISO 3166) only. 
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public static IEnumerable<FulfillmentOption> GetOptions(PackageInfo package)
        {
            LoadProviders();

            List<FulfillmentOption> allOptions = new List<FulfillmentOption>();

            // Options from every configured provider are merged into one list, not just the
            // default provider's.
            foreach (FulfillmentProvider provider in _providers)
            {
                allOptions.AddRange(provider.GetShippingOptions(package));
            }

            return allOptions;
        }

        public static IEnumerable<FulfillmentOption> GetOptions(PackageInfo package, FulfillmentRestriction restriction)
        {
            LoadProviders();

            List<FulfillmentOption> allOptions = new List<FulfillmentOption>();

            foreach (FulfillmentProvider provider in _providers)
            {
                allOptions.AddRange(provider.GetShippingOptions(package, restriction));
            }

            return allOptions;
        }

        /// <summary>
        /// Apply the appropriate shipping charges to a gievn order. This will
        /// retreive the desintation of the shipping address (zone) and finds
        /// the appropriate charges.
        /// </summary>
        public static Order ApplyShipping(Order order)
        {
            // An order with no lines gets a zero shipping charge instead of a quote.
            if (order.OrderLines.Count > 0)
            {
                string country = GetCountry(order);

                if (!string.IsNullOrEmpty(country))
                {
                    PackageInfo package = new PackageInfo
                    {
                        CreatedBy = order.CreatedBy,
                        CreatedOn = order.CreatedOn,
                        ModifiedBy = order.CreatedBy,
                        ModifiedOn = order.CreatedOn,
                        PackageInfoID = 1,
                        Weight = order.ItemsWeight,
                        Value = order.OrderTotal,
                        ToCountryCode = FulfillmentService.GetShippingZone(country).ToString()
                    };

                    // Use a standard, default for the moment...
                    List<FulfillmentOption> opts = GetOptions(package).ToList();
                    // Takes the first option across all providers, so provider order in
                    // configuration decides which charge applies; throws when no provider returns
                    // an option.
                    Services.Orders.OrderService.AddShippingAmount(opts[0]);
                }
            }
            else
            {
                // The empty-basket reset is written to the order object itself, whereas the charge
                // above goes through OrderService.
                order.ShippingAmount = 0.0M;
            }
            return order;
        }

        /// <summary>
        /// Maps a country code (ISO 3166) to a shipping zone id.
        /// </summary>
        private static int GetShippingZone(string country)
        {
            // Matching is case-sensitive and exact, so "gb" or an empty string falls through to
            // zone 3.
            switch (country)
            {
                case "GB":
                    return 0;
                case "AL":
                case "AN":
                case "AT":
                case "BE":
                case "BG":
                case "CY":
                case "CZ":
                case "DE":
                case "DK":
                case "EE":
                case "ES":
                case "FI":
                case "FR":
                case "GR":
                case "HU":
                case "IE":
                case "IT":
                case "LT":
                case "LU":
                case "LV":
                case "MT":
                case "NL":
                case "PL":
                case "PT":
                case "RO":
                case "SE":
                case "SI":
                case "SK":
                case "YU":
                    // Europe
                    return 1;
                case "CC":
                case "CX":
                case "EH":
                case "FM":
                case "GS":
                case "HM":
                case "IO":
                case "MC":
                case "MP":
                case "NF":
                case "PF":
                case "PM":
                case "PN":
                case "PW":
                case "SH":
                case "SJ":
                case "SM":
                case "SU":
                case "TF":
                case "TK":
                case "UM":
                case "VG":
                case "WF":
                case "YT":
                case "ZR":
                    // Rest of world
                    return 2;
                // Any code not listed, including null, lands in this zone.
                default:
                    // Presumably USA and CA
                    return 3;
            }
        }

        #endregion
    }
}
