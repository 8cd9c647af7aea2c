/*
 * Loads drop-shipment providers on first use from a configuration file mapped inside the web
 * application, then passes catalogue synchronisation and order submission to the default provider.
 * Every accessor calls LoadProviders first. LoadProviders checks the license, then, under a lock,
 * builds the provider collection from the services section and picks the default provider by its
 * configured name. The collection and the default provider are static, so all callers share them.
 */
namespace TelleNo.Services.DropShipment
{
    using System;
    using System.Configuration;
    using System.Web.Configuration;

    using TelleNo.Models;
    
    public static class DropShipmentService
    {
        /// <summary>
        /// A non-null value marks loading as complete. It is set only after _providers has been
        /// filled, so a non-null default means the collection exists.
        /// </summary>
        private static DropShipmentProvider _provider = null;
        private static DropShipmentProviderCollection _providers = null;
        private static object _lock = new object();
        private static DropShipmentSection sec; 

        /// <summary>
        /// Get the default drop shipment provider
        /// </summary>
        internal static DropShipmentProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// Get drop shipment provider
        /// </summary>
        internal static DropShipmentProvider Provider(string providerName)
        {
            LoadProviders();
            // A ProviderCollection returns null for an unknown name, so callers get null rather
            // than an exception.
            return (DropShipmentProvider)_providers[providerName];
        }

        /// <summary>
        /// Get all drop shipment providers available
        /// </summary>
        internal static DropShipmentProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        private static void LoadProviders()
        {
            // The outer check skips the license check and the lock once loading is done. The inner
            // check stops a thread that waited on the lock from loading a second time.
            if (_provider == null)
            {
                // validate license                
                if (TelleNo.Licensing.Validate())
                {
                    // lock
                    lock (_lock)
                    {
                        if (_provider == null)
                        {
                            var configFileMap =
                                new System.Configuration.ExeConfigurationFileMap();
                            // MapPath needs HttpContext.Current, so the first load must happen
                            // while an HTTP request is being handled.
                            configFileMap.ExeConfigFilename =
                                System.Web.HttpContext.Current.Server.MapPath("~/config/ConfigCommerce/ConfigCommerce.config");

                            var configuration =
                                ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

                            var csg = configuration.GetSectionGroup("cfgCommerce");
                            var sec = (TelleNo.Config.ServicesSection)configuration.GetSection("ServicesSection");
                            
                            _providers = new DropShipmentProviderCollection();
                            
                            // load
                            ProvidersHelper.InstantiateProviders(
                                sec.DropShipmentProviders,
                                _providers,
                                typeof(DropShipmentProvider));

                            // If no loaded provider has the configured default name, this is null
                            // and the next check throws. _provider then stays null, so the next
                            // call tries the whole load again.
                            _provider = (DropShipmentProvider)_providers[sec.DefaultDropShipmentProvider];

                            if (_provider == null)
                            {
                                throw new InvalidOperationException(Messages.DropShipmentProviderInstantiationError);
                            }
                        }
                    }
                }
                else
                {
                    // Any call made before loading succeeds fails here if the license check fails.
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }

        public static void SynchCatalogue(bool overwriteExisting, bool deleteNonExistent)
        {
            // Any exception from loading (license, configuration or missing default) surfaces to
            // the caller here.
            Provider().SynchCatalogue(overwriteExisting, deleteNonExistent);
        }

        public static void SubmitOrder(Order order)
        {
            Provider().SubmitOrder(order);
        } 
    }

}
