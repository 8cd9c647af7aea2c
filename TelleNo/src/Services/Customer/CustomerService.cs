/*
 * Static entry point for customer operations that forwards every call to a default
 * CustomerProvider. The provider set is built lazily on the first call, from the "services"
 * section of the "elvavelCommerce" group in a config file mapped under the web application's
 * ~/config/TelleNo folder. That first call therefore needs a live HttpContext. Loading is guarded
 * by Licensing.Validate and a double-checked lock on _lock, so concurrent first requests
 * instantiate the providers only once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using System.Web.Configuration;
using TelleNo.Config;
using TelleNo.Models;

namespace TelleNo.Services.Customer
{
	public static class CustomerService
	{
		internal static CustomerProvider Provider()
		{
			LoadProviders();
			return _provider;
		}

		/// <summary>
		/// Returns null for a name that is not in the collection, because the ProviderCollection
		/// indexer yields null for it.
		/// </summary>
		internal static CustomerProvider Provider(string providerName)
		{
			LoadProviders();
			return (CustomerProvider)CustomerService._providers[providerName];
		}

		internal static CustomerProviderCollection Providers()
		{
			LoadProviders();
			return _providers;
		}

		/// <summary>
		/// Licensing is checked only while no provider is loaded; once _provider is set, calls skip
		/// both the check and the lock. The second null test inside the lock stops a thread that
		/// waited for the lock from loading the providers again.
		/// </summary>
		private static void LoadProviders()
		{
			if (_provider == null)
			{
				if (Licensing.Validate())
				{
					bool lockTaken = false;
					try
					{
						System.Threading.Monitor.Enter(_lock, ref lockTaken);
						if (CustomerService._provider == null)
						{
							ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
							fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
							var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
							ConfigurationSectionGroup sectionGroup = configuration.GetSectionGroup("elvavelCommerce");
							ServicesSection serviceSection = (ServicesSection)sectionGroup.Sections["services"];
							CustomerService._providers = new CustomerProviderCollection();
							ProvidersHelper.InstantiateProviders(serviceSection.CustomerProviders, CustomerService._providers, typeof(CustomerProvider));
							// An unknown DefaultCustomerProvider name gives null here, and the
							// method throws. _provider stays null, so the next call retries the
							// whole load.
							CustomerService._provider = (CustomerProvider)CustomerService._providers[serviceSection.DefaultCustomerProvider];
							if (CustomerService._provider == null)
								throw new InvalidOperationException(Messages.CustomerProviderInstantiationError);
						}
					}
					finally
					{
						if (lockTaken)
							System.Threading.Monitor.Exit(_lock);
					}
				}
				else
					throw new InvalidOperationException(Messages.LicenseActivationError);
			}
		}

		public static int AddCustomer(TelleNo.Models.Customer customer)
		{
			return Provider().AddCustomer(customer);
		}

		public static int AddCustomer(TelleNo.Models.Customer customer, string password)
		{
			return Provider().AddCustomer(customer, password);
		}

		public static void UpdateCustomer(TelleNo.Models.Customer customer)
		{
			Provider().UpdateCustomer(customer);
		}

		public static void DeleteCustomer(TelleNo.Models.Customer customer)
		{
			Provider().DeleteCustomer(customer);
		}

		public static void SuspendCustomer(TelleNo.Models.Customer customer)
		{
			Provider().SuspendCustomer(customer);
		}

		public static TelleNo.Models.Customer GetCustomerById(int customerId)
		{
			return Provider().GetCustomerById(customerId);
		}

		public static TelleNo.Models.Customer GetCustomerByUserName(string userName)
		{
			return Provider().GetCustomerByUserName(userName);
		}

		public static List<TelleNo.Models.Customer> GetCustomers()
		{
			return Provider().GetCustomers();
		}

		private static CustomerProvider _provider = null;
		private static CustomerProviderCollection _providers = null;
		private static object _lock = new object();
	}
}
