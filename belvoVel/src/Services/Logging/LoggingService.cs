/*
 * Sends each log message to every configured logging provider that reports itself active. The
 * providers are read from the shared services configuration on first use and kept in static fields
 * for the life of the process. The provider named as the default must exist, or loading throws.
 * The Log overloads fill in defaults and all end in the six-argument overload. That overload loads
 * the providers if needed and calls CreateLog on each active one in collection order.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;
using belvoVel.Services.Logging;

namespace belvoVel.Services.Logging
{
    public class LoggingService
    {
        static LoggingProviderCollection _providers = null;
        static LoggingProvider _provider = null;
        static object _lock = new object();

        private string _logFilePath;
               
        internal static LoggingProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// An unknown name returns null, since ProviderCollection's indexer returns null for a
        /// missing key.
        /// </summary>
        internal static LoggingProvider Provider(string providerName)
        {
            LoadProviders();
            return (LoggingProvider)_providers[providerName];
        }

        internal static LoggingProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        private static void LoadProviders()
        {
            // The outer check skips the lock once loading has finished. The inner check stops a
            // thread that waited on the lock from building a second set.
            if (_provider == null)
            {
                lock (_lock)
                {
                    if (_provider == null)
                    {
                        belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();
                        _providers = new LoggingProviderCollection();
                        ProvidersHelper.InstantiateProviders(sec.LoggingProviders, _providers, typeof(LoggingProvider));
                        // _providers is assigned before _provider, so a non-null _provider means
                        // the collection is already filled.
                        _provider = (LoggingProvider)_providers[sec.DefaultLoggingProvider];

                        // On this failure _providers is set but _provider stays null, so the next
                        // call reads the configuration and rebuilds everything again.
                        if (_provider == null)
                            throw new InvalidOperationException("Unable to load LoggingProvider");
                    }
                }
            }
        }

        /// <summary>
        /// Uses local time. The shorter overloads supply empty details, a null source, an empty
        /// file path and log type -1.
        /// </summary>
        public static void Log(string message)
        {
            Log(message, DateTime.Now);
        }

        public static void Log(string message, DateTime currentDate)
        {
            Log(message, currentDate, String.Empty);
        }

        public static void Log(string message, DateTime currentDate, string details)
        {
            Log(message, currentDate, details, null);
        }

        public static void Log(string message, DateTime currentDate, string details, object source)
        {
            Log(message, currentDate, details, source, String.Empty, -1);
        }

        public static void Log(string message, DateTime currentDate, string details, object source, string filePath, int logType)
        {
            LoadProviders();
            // There is no try/catch, so an exception from one provider stops the loop and later
            // providers miss that message.
            foreach (LoggingProvider provider in _providers)
            {
                if (provider.IsActive)
                    provider.CreateLog(message, currentDate, details, source, filePath, logType);
            }

        }


    }
}
