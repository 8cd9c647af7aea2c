/*
 * Tax provider that charges one flat rate, read from its vatRate parameter in the services
 * section, for every country and region. The rate is read on first use and kept for the life of
 * the instance, and both ApplyTax overloads multiply the order's SubTotal by it.
 */
using belvoVel.Services;
using TelleNo.Config;
using TelleNo.Models;
using System;
using System.Collections.Specialized;


namespace TelleNo.Services.Tax
{
	internal class SimpleFlatRateTaxProvider : TaxProvider
	{
		/// <summary>
		/// -1 marks "not loaded yet"; a configured rate of -1 would be re-read on every access.
		/// </summary>
		private decimal _vatRate = -1;
		private bool _isActive;

		public override bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
			}
		}

		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			if (string.IsNullOrEmpty(name))
			{
				name = "simpleFlatRateTaxProvider";
			}

			// Add a default "description" attribute to config if the
			// attribute doesn't exist or is empty
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", "Simple Flat Rate Tax Provider");
			}

			// Call the base class's Initialize method
			base.Initialize(name, config);
		}

		public decimal VatRate
		{
			get
			{
				if (_vatRate == -1)
				{
					ServicesSection servicesSection = ProviderUtils.GetServiceSection();
					// The entry is found by this provider's Name, so it must match the key under
					// TaxProviders; a null value converts to 0.
					_vatRate = Convert.ToDecimal(servicesSection.TaxProviders[this.Name].Parameters["vatRate"]);
                }
				return _vatRate;
			}
		}

		public override decimal GetTaxRate(string countryCode, string countyState)
		{
			return this.VatRate;
		}

		public override decimal GetTaxRate(string countryCode, string countyState, ProviderArguments args)
		{
			return this.VatRate;
		}

		public override Order ApplyTax(Order order)
		{
			order.TaxRate = this.VatRate;
			// The rate is a fraction: SubTotal 200 at rate 0.2 gives TaxAmount 40.
			order.TaxAmount = order.SubTotal * order.TaxRate;
			return order;
		}

		public override Order ApplyTax(Order order, ProviderArguments args)
		{
			order.TaxRate = this.VatRate;
			order.TaxAmount = order.SubTotal * order.TaxRate;

			return order;
		}


	}

}
