/*
 * Static front for account operations: session check, login, logout, reset tokens, password update
 * and password validation. Each public method forwards to the default security provider.
 * LoadProviders builds that provider once from the services configuration and keeps it in static
 * fields. Loading throws when the configured default name matches no provider, so callers see that
 * error on their first call instead of receiving a null provider.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;

namespace belvoVel.Services.Security
{
    public class SecurityService
    {
        static SecurityProvider _provider = null;
        static SecurityProviderCollection _providers = null;
        static object _lock = new object();

        static SecurityServiceSection sec;

        internal static SecurityProvider Provider() 
        {
            LoadProviders();
            return _provider;
        }

        internal static SecurityProvider Provider(string providerName)
        {
            // An unknown name returns null rather than throwing.
            LoadProviders();
            return (SecurityProvider)_providers[providerName];
        }

        internal static SecurityProviderCollection Providers()
        {
            LoadProviders(); 
            return _providers;
        }

        /// <summary>
        /// Instantiate the SecurityProvider derived class based on the config
        /// </summary>
        private static void LoadProviders()
        {
            // The outer check avoids the lock after the first successful load. The inner check
            // stops a thread that waited on the lock from building a second set.
            if (_provider == null)
            {
                lock (_lock) // don't want multiple threads to reload the provider at the same time
                {
                    if (_provider == null)
                    {
                        belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();

                        _providers = new SecurityProviderCollection();
                        ProvidersHelper.InstantiateProviders(sec.SecurityProviders, _providers, typeof(SecurityProvider));
                        // _providers is filled before _provider is set, so a non-null _provider
                        // always comes with a complete collection.
                        _provider = (SecurityProvider)_providers[sec.DefaultSecurityProvider];

                        // On this failure _provider stays null, so a later call repeats the whole
                        // load.
                        if (_provider == null)
                            throw new InvalidOperationException(Messages.SecurityProviderInstantiationError);
                    }
                }
            }
        }

        public static bool isLoggedIn()
        {
            return Provider().isLoggedIn();
        }

        public static bool Login(string username, string password)
        {
            return Provider().Login(username, password);
        }

        public static bool Logout()
        {
            return Provider().Logout();
        }

        public static string GenerateResetToken(string username)
        {
            return Provider().GenerateResetToken(username);
        }

        public static void UpdateCustomerPassword(string username, string password)
        {
            Provider().UpdateCustomerPassword(username, password);
        }

        public static string GetCurrentUser()
        {
            return Provider().GetCurrentUser();
        }

        public static bool ValidateCurrentUserPassword(string password)
        {
            return Provider().ValidateCurrentUserPassword(password);
        }

    }
}
