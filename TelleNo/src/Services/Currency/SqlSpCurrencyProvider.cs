/*
 * Serves currency records through stored procedures over plain ADO.NET, behind the
 * CurrencyProvider contract. Each public call builds a connection string from this provider's own
 * configuration entry, opens its own SqlConnection, runs one procedure and disposes the connection
 * in a finally block. Reads go through Load, which maps one reader row to a Currency. A failure on
 * a required column becomes an InvalidOperationException naming that column, while optional
 * columns keep their defaults. Lookups by id or ISO code have no fallback to the default currency.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using TelleNo.Models;

namespace TelleNo.Services.Currency
{
    internal class SqlSpCurrencyProvider : CurrencyProvider
    {
        private bool _isActive;
        private string _defaultCurrency = "";
        public override bool IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                this._isActive = value;
            }
        }

        /// <summary>
        /// An empty name falls back to "sqlSpCurrencyProvider", and that name is the key
        /// DefaultCurrency and connectionString later use to find this provider's settings.
        /// </summary>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
            {
                name = "sqlSpCurrencyProvider";
            }
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Sql Stored Procedure Currency Provider");
            }
            base.Initialize(name, config);
        }

        /// <summary>
        /// Cached after the first non-empty read. An empty configured value is looked up again on
        /// every access.
        /// </summary>
        public string DefaultCurrency
        {
            get
            {
                if (string.IsNullOrEmpty(this._defaultCurrency))
                {
                    TelleNo.Config.ServicesSection serviceSection = ProviderUtils.GetServiceSection();
                    this._defaultCurrency = serviceSection.CurrencyProviders[this.Name].Parameters["defaultCurrency"];
                }
                return this._defaultCurrency;
            }
        }

        /// <summary>
        /// Resolves connectionStringName from this provider's own entry, then returns that named
        /// connection string. It runs afresh for every operation, so configuration is read on each
        /// call.
        /// </summary>
        private string connectionString()
        {
            TelleNo.Config.ServicesSection serviceSection = ProviderUtils.GetServiceSection();
            ConnectionStringSettingsCollection connectionStrings = ProviderUtils.GetConnectionStrings();
            var connectionStringName = serviceSection.CurrencyProviders[this.Name].Parameters["connectionStringName"];
            return connectionStrings[connectionStringName].ConnectionString;
        }

        /// <summary>
        /// Reads the reader to its end, and no rows give an empty list.
        /// </summary>
        private List<TelleNo.Models.Currency> LoadList(IDataReader rdr)
        {
            List<TelleNo.Models.Currency> list = new List<TelleNo.Models.Currency>();
            while (rdr.Read())
                list.Add(this.Load(rdr));
            return list;
        }

        /// <summary>
        /// Expects the reader to be positioned on a row already. Convert.ToString turns a DBNull
        /// column into an empty string, so a text column fails only when it is absent. currencyId
        /// and createdOn also fail on DBNull, because Convert.ToInt32 and Convert.ToDateTime throw
        /// InvalidCastException for it. Each failure is rethrown with the column name appended to
        /// Messages.CurrencyRequiredAttributesMissing.
        /// </summary>
        private TelleNo.Models.Currency Load(IDataReader rdr)
        {
            TelleNo.Models.Currency currency = new TelleNo.Models.Currency();
            try
            {
                currency.CurrencyID = Convert.ToInt32(rdr["currencyId"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": currencyId");
            }
            try
            {
                currency.Name = Convert.ToString(rdr["name"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": name");
            }
            try
            {
                currency.IsoCode = Convert.ToString(rdr["isoCode"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": isoCode");
            }
            try
            {
                currency.Symbol = Convert.ToString(rdr["symbol"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": symbol");
            }
            try
            {
                currency.HtmlSymbol = Convert.ToString(rdr["htmlSymbol"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": htmlSymbol");
            }
            try
            {
                // Attributes are deserialized only for a non-null, non-blank value. A value that
                // fails to deserialize is ignored, and Attributes stays as it was.
                if (rdr["attributes"] != DBNull.Value && !string.IsNullOrWhiteSpace(rdr["attributes"].ToString()))
                    currency.Attributes.Deserialize(rdr["attributes"].ToString());
            }
            catch (Exception e)
            {
                // Optional field, swallow exception
            }
            try
            {
                currency.CreatedOn = Convert.ToDateTime(rdr["createdOn"]);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Messages.CurrencyRequiredAttributesMissing + ": createdOn");
            }
            try
            {
                currency.CreatedBy = Convert.ToString(rdr["createdBy"]);
            }
            catch (Exception e)
            {
                // optional field
            }
            // A DBNull modifiedOn makes Convert.ToDateTime throw, the exception is swallowed, and
            // ModifiedOn keeps its default value.
            try
            {
                currency.ModifiedOn = Convert.ToDateTime(rdr["modifiedOn"]);
            }
            catch (Exception e)
            {
                // optional field
            }
            try
            {
                currency.ModifiedBy = Convert.ToString(rdr["modifiedBy"]);
            }
            catch (Exception e)
            {
                // optional field
            }
            return currency;
        }

        public override IEnumerable<TelleNo.Models.Currency> GetCurrencies()
        {
            // The finally block disposes the connection even when Open, ExecuteReader or Load
            // throws. The explicit Close calls run only on success.
            SqlConnection connection = new SqlConnection(this.connectionString());
            List<TelleNo.Models.Currency> list = new List<TelleNo.Models.Currency>();
            try
            {
                connection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgGetAllCurrencies", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader rdr = sqlCommand.ExecuteReader();
                // The whole list is filled before the connection closes, so callers get loaded
                // objects and never a live reader.
                list = this.LoadList(rdr);
                rdr.Close();
                connection.Close();
            }
            finally
            {
                connection.Dispose();
            }
            return list;
        }

        public override TelleNo.Models.Currency GetCurrency(int currencyID)
        {
            SqlConnection connection = new SqlConnection(this.connectionString());
            TelleNo.Models.Currency currency = new TelleNo.Models.Currency();
            try
            {
                connection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgGetCurrency_ById", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@currencyID", SqlDbType.Int);
                sqlCommand.Parameters["@currencyID"].Value = currencyID;
                SqlDataReader rdr = sqlCommand.ExecuteReader();
                // The result of Read is not checked. When no row matches, Load's first column
                // access fails, and the caller sees the missing-currencyId
                // InvalidOperationException instead of null.
                rdr.Read();
                currency = this.Load(rdr);
                rdr.Close();
                connection.Close();
            }
            finally
            {
                connection.Dispose();
            }
            return currency;
        }

        public override TelleNo.Models.Currency GetCurrencyByIso(string isoCode)
        {
            SqlConnection connection = new SqlConnection(this.connectionString());
            TelleNo.Models.Currency currency = new TelleNo.Models.Currency();
            try
            {
                connection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgGetCurrency_ByIsoCode", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@isoCode", SqlDbType.NVarChar);
                sqlCommand.Parameters["@isoCode"].Value = isoCode;
                SqlDataReader rdr = sqlCommand.ExecuteReader();
                // As with lookup by id, an unknown ISO code ends in the missing-currencyId
                // InvalidOperationException from Load, not in null or the default currency.
                rdr.Read();
                currency = this.Load(rdr);
                rdr.Close();
                connection.Close();
            }
            finally
            {
                connection.Dispose();
            }
            return currency;
        }

        public override TelleNo.Models.Currency GetDefaultCurrency()
        {
            // Goes through GetCurrencyByIso, so a missing default row throws as that method does.
            return this.GetCurrencyByIso(this.DefaultCurrency);
        }

        /// <summary>
        /// Sends all six values to cfgUpdateCurrency. The count ExecuteNonQuery returns is
        /// discarded, so nothing here checks that a row with this id existed.
        /// </summary>
        public override void UpdateCurrency(int currencyID, string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate)
        {
            SqlConnection sqlConnection = new SqlConnection(this.connectionString());
            try
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgUpdateCurrency", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@currencyID", SqlDbType.Int);
                sqlCommand.Parameters["@currencyID"].Value = currencyID;
                sqlCommand.Parameters.Add("@name", SqlDbType.NVarChar);
                sqlCommand.Parameters["@name"].Value = name;
                sqlCommand.Parameters.Add("@isoCode", SqlDbType.NVarChar);
                sqlCommand.Parameters["@isoCode"].Value = isoCode;
                sqlCommand.Parameters.Add("@symbol", SqlDbType.NVarChar);
                sqlCommand.Parameters["@symbol"].Value = symbol;
                sqlCommand.Parameters.Add("@htmlSymbol", SqlDbType.NVarChar);
                sqlCommand.Parameters["@htmlSymbol"].Value = htmlSymbol;
                sqlCommand.Parameters.Add("@exchangeRate", SqlDbType.Decimal);
                sqlCommand.Parameters["@exchangeRate"].Value = exchangeRate;
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            finally
            {
                sqlConnection.Dispose();
            }
        }

        public override int AddCurrency(string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate)
        {
            SqlConnection connection = new SqlConnection(this.connectionString());
            int currencyId = -1;
            try
            {
                connection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgAddCurrency", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@name", SqlDbType.NVarChar);
                sqlCommand.Parameters["@name"].Value = name;
                sqlCommand.Parameters.Add("@isoCode", SqlDbType.NVarChar);
                sqlCommand.Parameters["@isoCode"].Value = isoCode;
                sqlCommand.Parameters.Add("@symbol", SqlDbType.NVarChar);
                sqlCommand.Parameters["@symbol"].Value = symbol;
                sqlCommand.Parameters.Add("@htmlSymbol", SqlDbType.NVarChar);
                sqlCommand.Parameters["@htmlSymbol"].Value = htmlSymbol;
                sqlCommand.Parameters.Add("@exchangeRate", SqlDbType.Decimal);
                sqlCommand.Parameters["@exchangeRate"].Value = exchangeRate;
                // The new id is the first column of the first row that cfgAddCurrency returns. If
                // there is no row, ExecuteScalar gives null and Convert.ToInt32 turns it into 0; a
                // DBNull value throws InvalidCastException.
                currencyId = Convert.ToInt32(sqlCommand.ExecuteScalar());
                connection.Close();
            }
            finally
            {
                connection.Dispose();
            }
            return currencyId;
        }

        public override void DeleteCurrency(int currencyID)
        {
            SqlConnection sqlConnection = new SqlConnection(this.connectionString());
            try
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand("cfgDeleteCurrency", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@currencyID", SqlDbType.Int);
                sqlCommand.Parameters["@currencyID"].Value = currencyID;
                // The affected-row count is discarded, so deleting an id that has no row completes
                // without an error.
                sqlCommand.ExecuteNonQuery();
                sqlConnection.Close();
            }
            finally
            {
                sqlConnection.Dispose();
            }
        }
    }
}
