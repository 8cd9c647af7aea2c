using belvoVel.Services;
using TelleNo.Config;
using TelleNo.Models;
using System.Configuration;
using System.Data.SqlClient;


namespace TelleNo.Services.Tax
{
	internal class SqlBasicTaxProvider : TaxProvider
	{

		private string _vatRate;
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

		/// <summary>
		/// Looks the connection string up by the name in this provider's "connectionStringName"
		/// parameter; the file is read on each call.
		/// </summary>
		private string connectionString()
		{
			ServicesSection fs = ProviderUtils.GetServiceSection() as ServicesSection;
            ConnectionStringSettingsCollection conStrs = ProviderUtils.GetConnectionStrings();

			string cnStrName = fs.TaxProviders[this.Name].Parameters["connectionStringName"];

			return conStrs[cnStrName].ConnectionString;
		}


		public override decimal GetTaxRate(string countryCode, string countyState)
		{
			decimal retVal = 0;

			SqlConnection con = new SqlConnection(connectionString());

			try
			{

			}
			finally
			{
				// The connection is always closed and disposed, even when the try block throws.
				con.Close(); con.Dispose();
			}

			return retVal;
		}

		public override decimal GetTaxRate(string countryCode, string countyState, ProviderArguments args)
		{
			decimal retVal = 0;

            SqlConnection con = new SqlConnection(connectionString());

			try
			{

			}
			finally
			{
				con.Close(); con.Dispose();
			}

			return retVal;
		}

		public override Order ApplyTax(Order order)
		{
			// The rate returned is stored in TaxAmount as-is; it is not multiplied by the
			// subtotal, and TaxRate is left unchanged.
			order.TaxAmount = this.GetTaxRate(order.ShippingAddress.Country, order.ShippingAddress.CountyState);
			return order;
		}

		public override Order ApplyTax(Order order, ProviderArguments args)
		{
			order.TaxAmount = this.GetTaxRate(order.ShippingAddress.Country, order.ShippingAddress.CountyState);

			return order;
		}
	}

}
