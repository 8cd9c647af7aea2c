/*
 * Gives static access to the configured postcode lookup providers. The first call to any member
 * checks the licence, then loads every provider listed in the services config section and picks
 * the default one by name. Later calls reuse the cached instances. The two lookup methods forward
 * to the default provider. Loading throws InvalidOperationException when the licence check fails
 * or the default name matches no provider.
 */
using TelleNo.Config;
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;

namespace TelleNo.Services.Postcode
{
    public class PostcodeService
    {
        /// <summary>
        /// _provider also acts as the loaded flag: while it is null, every call repeats the licence
        /// check and the loading.
        /// </summary>
        static PostcodeProvider _provider = null;
        static PostcodeProviderCollection _providers = null;
        static object _lock = new object();

        static internal PostcodeProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        static internal PostcodeProvider Provider(string providerName)
        {
            LoadProviders();
            // Returns null when no provider has that name or the provider is not a
            // PostcodeProvider, because of the 'as' cast.
            return _providers[providerName] as PostcodeProvider;
        }

        static internal PostcodeProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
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

                            _providers = new PostcodeProviderCollection();
                            // If the default name then matches nothing, _providers has already
                            // been replaced while _provider stays null, so the next call rebuilds
                            // the whole collection.
                            ProvidersHelper.InstantiateProviders(sec.PostcodeProviders, _providers, typeof(PostcodeProvider));
                            _provider = _providers[sec.DefaultPostcodeProvider] as PostcodeProvider;

                            if (_provider == null)
                            {
                                throw new InvalidOperationException(Messages.PostcodeProviderInstantiationError);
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
        /// Returns a collection of addresses using the default provider
        /// </summary>
        /// <param name="postcode"></param>
        /// <returns></returns>
        public static IEnumerable<Models.Address> GetAddressListFromPostcode(string postcode)
        {
            return Provider().GetAddressListFromPostcode(postcode);
        }

        /// <summary>
        /// Gets an address using the Sid
        /// </summary>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public static Models.Address GetAddressById(string addressId)
        {
            return Provider().GetAddressById(addressId);
        }
    }
}
