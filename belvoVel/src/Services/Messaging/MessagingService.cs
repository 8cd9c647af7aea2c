using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;

namespace belvoVel.Services.Messaging
{
    /// <summary>
    /// Messaging Service is a class that will initiate the service and calls to the 
    /// messaging providers as required by the application. The configuration file
    /// defines the providers and the default provider that will be used.
    /// </summary>
    public class MessagingService
    {
        /// <summary>
        /// Loaded lazily and shared across threads. Every read goes through LoadProviders.
        /// </summary>
        static MessagingProvider _provider = null;
        static MessagingProviderCollection _providers = null;
        static object _lock = new object();

 

        internal static MessagingProvider Provider() 
        {
            LoadProviders();
            return _provider;
        }

        internal static MessagingProvider Provider(string providerName)
        {
            LoadProviders();
            // Returns null for an unknown name rather than throwing.
            return (MessagingProvider)_providers[providerName];
        }

        internal static MessagingProviderCollection Providers()
        {
            LoadProviders(); 
            return _providers;
        }

        /// <summary>
        /// Instantiate the MessagingProvider derived class based on the config
        /// </summary>
        private static void LoadProviders()
        {
            // The outer check avoids taking the lock once loading has succeeded. The inner check
            // stops a thread that waited from loading a second time.
            if (_provider == null)
            {
                lock (_lock) // don't want multiple threads to reload the provider at the same time
                {
                    if (_provider == null)
                    {
                        belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();

                        _providers = new MessagingProviderCollection();
                        ProvidersHelper.InstantiateProviders(sec.MessagingProviders, _providers, typeof(MessagingProvider));
                        _provider = (MessagingProvider)_providers[sec.DefaultMessagingProvider];

                        // If the default name has no matching configured provider, this throws.
                        // _provider stays null, so the next call tries the load again.
                        if (_provider == null)
                            throw new InvalidOperationException(Messages.MessagingProviderInstantiationError);
                    }
                }
            }
        }



        /// <summary>
        /// Always routes to the default provider, even when other providers are configured.
        /// </summary>
        public static string sendMessage(string recipient, string emailtype, Dictionary<string, string> dictionary)
        {
            return Provider().sendMessage(recipient, emailtype, dictionary);
        }
    }
}
