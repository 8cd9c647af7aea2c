/*
 * Tax provider that reads rates from the elvavelTaxRate table, choosing the row for the country
 * and county or state of the order's shipping address. Each rate lookup reads the configuration to
 * find its connection string, opens a new connection, runs one parameterised query and closes the
 * connection in a finally block. Nothing is cached, so every ApplyTax call hits both the config
 * file and the database.
 */
using belvoVel.Services;
using TelleNo.Config;
using TelleNo.Models;
using System;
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
		/// The provider's connectionStringName parameter names an entry in the connection strings
		/// of the same config file; an unknown name makes the lookup return null and reading
		/// ConnectionString throws.
		/// </summary>
		private string connectionString()
		{
			ServicesSection servicesSection = ProviderUtils.GetServiceSection();
            ConnectionStringSettingsCollection conStrs = ProviderUtils.GetConnectionStrings();

			string cnStrName = servicesSection.TaxProviders[this.Name].Parameters["connectionStringName"];

			return conStrs[cnStrName].ConnectionString;
		}


		/// <summary>
		/// The rate stored for the country and county or state, else the country's rate (the row with
		/// no county or state), else 0.
		/// </summary>
		private decimal ReadTaxRate(SqlConnection con, string countryCode, string countyState)
		{
			// Matches the exact region row and the country-wide row; in SQL Server NULL sorts last
			// under DESC, so a region row wins when both exist. A null countyState compares as
			// unknown, so only the country-wide row can match.
			SqlCommand cmd = new SqlCommand("SELECT TOP 1 [Rate] FROM [dbo].[elvavelTaxRate] WHERE [CountryCode] = @countryCode " +
				"AND ([CountyState] = @countyState OR [CountyState] IS NULL) ORDER BY [CountyState] DESC", con);
			cmd.Parameters.AddWithValue("@countryCode", (object)countryCode ?? DBNull.Value);
			cmd.Parameters.AddWithValue("@countyState", (object)countyState ?? DBNull.Value);

			// Opens the connection handed in; closing it is left to the caller's finally block.
			con.Open();
			object rate = cmd.ExecuteScalar();

			// ExecuteScalar gives null when no row matches and DBNull when the stored Rate is
			// NULL; both become 0.
			return rate == null || rate == DBNull.Value ? 0 : Convert.ToDecimal(rate);
		}

		public override decimal GetTaxRate(string countryCode, string countyState)
		{
			decimal retVal = 0;

			SqlConnection con = new SqlConnection(connectionString());

			try
			{
				retVal = ReadTaxRate(con, countryCode, countyState);
			}
			finally
			{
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
				retVal = ReadTaxRate(con, countryCode, countyState);
			}
			finally
			{
				con.Close(); con.Dispose();
			}

			return retVal;
		}

		public override Order ApplyTax(Order order)
		{
			// The rate of the shipping address is a fraction, e.g. SubTotal 100 at rate 0.075 gives
			// TaxAmount 7.5 (the tax comes from the rate itself: the order's TaxRate reads rounded).
			decimal rate = this.GetTaxRate(order.ShippingAddress.Country, order.ShippingAddress.CountyState);
			order.TaxRate = rate;
			order.TaxAmount = order.SubTotal * rate;
			return order;
		}

		public override Order ApplyTax(Order order, ProviderArguments args)
		{
			// Same lookup and arithmetic as the overload above; the arguments are not used.
			decimal rate = this.GetTaxRate(order.ShippingAddress.Country, order.ShippingAddress.CountyState);
			order.TaxRate = rate;
			order.TaxAmount = order.SubTotal * rate;

			return order;
		}
	}

}
