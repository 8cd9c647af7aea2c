using System;
using System.Linq;
using System.Configuration.Provider;
using TelleNo.Config;
using System.Web.Configuration;
using System.Data.Common;

namespace TelleNo.Services.Import
{
    /// <summary>
    /// This method provides access to import methods
    /// </summary>
	public class ImportService
	{
        /// <summary>
        /// Import has no default provider; callers pick one by name through Provider(string).
        /// </summary>
        private static ImportProviderCollection _providers = null;
		private static object _lock = new object();

        #region class methods

        /// <summary>
        /// Accesses an instance of an ImportProvider from the collection.
        /// </summary>
        /// <param name="providerName">The name of the provider to be retrieved</param>
        /// <returns></returns>
        internal static ImportProvider Provider(string providerName)
        {
            // Returns null when no provider with that name is configured.
            LoadProviders();
            return (ImportProvider)_providers[providerName];
        }

        /// <summary>
        /// Returns the collection of ImportProvider instances
        /// </summary>
        /// <returns></returns>
        internal static ImportProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        /// <summary>
        /// Same double-checked, licence-gated loading as the other services, but with no check for
        /// a default provider.
        /// </summary>
        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_providers == null)
            {
                // license check
                if (Licensing.Validate())
                {
                    // Do this again to make sure we're still null
                    lock (_lock)
                    {
                        if (_providers == null)
                        {
                            // Get a reference to the <startkit><services> section
                            ServicesSection section = ProviderUtils.GetServiceSection();

                            // Filled before it is assigned, so another thread that passes the outer
                            // null check never sees a collection that is still empty.
                            ImportProviderCollection providers = new ImportProviderCollection();
                            
                            //ProvidersHelper class provided by MS to help with loading 
                            //Provider model configuration sections.
                            ProvidersHelper.InstantiateProviders(section.ImportProviders, providers, typeof(ImportProvider));
                            _providers = providers;
                        }
                    }
                }
                else
                    throw new InvalidOperationException(Messages.LicenseActivationError);
            }
        }
        #endregion

    }
}
