using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Configuration;

namespace TelleNo.Services.Address
{
    /// <summary>
    /// Static entry point for address operations. Every call goes through Provider(), which loads
    /// the configured providers once per application domain and then forwards to the default one.
    /// </summary>
    public class AddressService
    {
        #region Private

        /// <summary>
        /// A non-null _provider marks a completed load. It is assigned after _providers, so a
        /// failed load leaves it null and the next call retries from the start.
        /// </summary>
        private static AddressProvider _provider = null;
        private static AddressProviderCollection _providers = null;
        private static object _lock = new object();
        private static AddressServiceSection sec;

        #endregion

        #region Providers

        /// <summary>
        /// Return the selected service provider
        /// </summary>
        /// <returns></returns>
        internal static AddressProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// Return the selected service provider
        /// </summary>
        /// <returns></returns>
        internal static AddressProvider Provider(string providerName)
        {
            LoadProviders();
            // The indexer returns null for an unknown name, so callers get null, not an exception.
            // The cast cannot fail, since only AddressProvider types were loaded.
            return (AddressProvider)_providers[providerName];
        }

        /// <summary>
        /// Return a collection of the service providers
        /// </summary>
        /// <returns></returns>
        internal static AddressProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        /// <summary>
        /// Loads the configured providers
        /// </summary>
        private static void LoadProviders()
        {
            // Make sure the provider is not null
            if (_provider == null)
            {
                // The licence is checked only while nothing is loaded; once a provider is cached,
                // later calls skip the check.
                if (Licensing.Validate())
                {
                    // Double-checked lock: concurrent first requests wait here, only the first
                    // builds the providers, and the rest find _provider set.
                    lock (_lock)
                    {
                        // Double-check previous lock
                        if (_provider == null)
                        {
                            // Create a map to the current configuration file
                            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                            // Needs a live HTTP request: HttpContext.Current is null outside one,
                            // and this line would then throw NullReferenceException.
                            map.ExeConfigFilename = System.Web.HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");

                            // Get the current configuration file.
                            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                            // Load configuration file
                            ConfigurationSectionGroup csGroup = configuration.GetSectionGroup("elvavelCommerce");
                            // The file must hold a elvavelCommerce section group with a services
                            // section; GetSectionGroup returns null when the group is absent.
                            TelleNo.Config.ServicesSection servicesSection = (TelleNo.Config.ServicesSection)csGroup.Sections["services"];

                            // Load registered providers and point "_provider" to the default provider
                            _providers = new AddressProviderCollection();
                            // Creates and initialises every listed provider; each listed type must
                            // derive from AddressProvider.
                            ProvidersHelper.InstantiateProviders(servicesSection.AddressProviders, _providers, typeof(AddressProvider));
                            // A default name with no matching provider yields null, which the
                            // check below turns into an error.
                            _provider = (AddressProvider)_providers[servicesSection.DefaultAddressProvider];

                            if (_provider == null)
                            {
                                throw new InvalidOperationException(Messages.AddressProviderInstantiationError);
                            }
                        }
                    }
                }
                else
                {
                    // Thrown on every call until the licence validates, since nothing gets cached.
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }

        #endregion

        #region Address

        /// <summary>
        /// Returns an address
        /// </summary>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public static Models.Address GetAddress(Int32 addressId)
        {
            // Each wrapper forwards to the default provider; the first call may throw the licence
            // or configuration errors raised while loading.
            return Provider().GetAddress(addressId);
        }

        /// <summary>
        /// Returns all addresses
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Models.Address> GetAllAddresses()
        {
            return Provider().GetAllAddresses();
        }

        /// <summary>
        /// Returns current customer addresses
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Models.Address> GetCurrentCustomerAddresses()
        {
            return Provider().GetCurrentCustomerAddresses();
        }

        /// <summary>
        /// Returns selected customer addresses
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IEnumerable<Models.Address> GetCustomerAddresses(Guid userId)
        {
            return Provider().GetCustomerAddresses(userId);
        }

        /// <summary>
        /// Returns selected customer addresses
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static IEnumerable<Models.Address> GetCustomerAddresses(String userName)
        {
            return Provider().GetCustomerAddresses(userName);
        }

        /// <summary>
        /// Returns current customer default billing address
        /// </summary>
        /// <returns></returns>
        public static Models.Address GetCurrentCustomerDefaultBillingAddress()
        {
            return Provider().GetCurrentCustomerDefaultBillingAddress();
        }

        /// <summary>
        /// Returns current customer default shipping address
        /// </summary>
        /// <returns></returns>
        public static Models.Address GetCurrentCustomerDefaultShippingAddress()
        {
            return Provider().GetCurrentCustomerDefaultShippingAddress();
        }

        /// <summary>
        /// Create address
        /// </summary>
        /// <param name="isBillingDefault"></param>
        /// <param name="isShippingDefault"></param>
        /// <param name="userName"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="phone"></param>
        /// <param name="address1"></param>
        /// <param name="address2"></param>
        /// <param name="city"></param>
        /// <param name="countyState"></param>
        /// <param name="country"></param>
        /// <param name="zipCode"></param>
        /// <param name="createdOn"></param>
        /// <param name="createdBy"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        /// <returns></returns>
        public static Models.Address CreateAddress(Boolean isBillingDefault, Boolean isShippingDefault, String userName, 
                                            String firstName, String lastName, String phone, String address1, String address2, String city, 
                                            String countyState, String country, String zipCode, 
                                            DateTime createdOn, String createdBy, DateTime modifiedOn, String modifiedBy)
        {
            // Arguments pass through unchanged and in order; the audit dates come from the caller.
            return Provider().CreateAddress(isBillingDefault, isShippingDefault, userName, firstName, lastName, phone, address1, address2, city,
                                                countyState, country, 
                                                zipCode, createdOn, createdBy, modifiedOn, modifiedBy);
        }

        /// <summary>
        /// Create address using address object parameters
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static Models.Address CreateAddress(Models.Address address)
        {
            return Provider().CreateAddress(address);
        }

        /// <summary>
        /// Delete Address
        /// </summary>
        /// <param name="address"></param>
        public static void DeleteAddress(Models.Address address)
        {
            Provider().DeleteAddress(address);
        }

        /// <summary>
        /// Delete address using addressId
        /// </summary>
        /// <param name="addressId"></param>
        public static void DeleteAddress(Int32 addressId)
        {
            Provider().DeleteAddress(addressId);
        }

        /// <summary>
        /// Update address
        /// </summary>
        /// <param name="address"></param>
        public static void UpdateAddress(Models.Address address)
        {
            Provider().UpdateAddress(address);
        }

        #endregion

    }
}
