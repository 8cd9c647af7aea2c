/*
 * Copies product rows from a SQL Server stored procedure into the catalogue, matching each row to
 * an existing product by SKU. Initialize fills in a default name and description before the
 * provider base runs. The parameterless Import opens a connection built from configuration, reads
 * every row, and then builds a new product, rewrites an existing one, or skips it. Each product is
 * handed to the catalogue one row at a time, so rows handled before a failure have already been
 * passed to AddProduct. The reader and connection are closed in a finally block, and the
 * destination-based overloads always throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using TelleNo.Config;

namespace TelleNo.Services.Import
{
    /// <summary>
    /// Imports products from a Commerce Starter Kit database.
    /// </summary>
    internal class CskImportProvider : ImportProvider
    {
        #region Properties

        private bool _IsActive;

        public override bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        #endregion

        #region Provider
        /// <summary>
        /// The provider framework calls this with the attributes of the config entry, and
        /// base.Initialize records the name and description given here.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
                name = "cskImportProvider";
            // The key is removed before Add because NameValueCollection.Add appends to an existing
            // key instead of replacing it, which would join the empty description to the default
            // one.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Commerce Starter Kit Import Provider");
            }

            //Initialize the base provider
            base.Initialize(name, config);
        }
        #endregion

        /// <summary>
        /// Reads the import provider entry keyed "cskProvider", whatever name this instance was
        /// given, then looks up that connection string by name; a missing entry makes this throw
        /// before any connection opens.
        /// </summary>
        private static string connectionString()
        {
            ServicesSection serviceSec = ProviderUtils.GetServiceSection();
            ConnectionStringSettingsCollection connectionStrings = ProviderUtils.GetConnectionStrings();
            string connectionStringName = serviceSec.ImportProviders["cskProvider"].Parameters["connectionStringName"];
            return connectionStrings[connectionStringName].ConnectionString;
        }

        #region Methods

        /// <summary>
        /// Products whose SKU is missing are created; existing ones are changed only when
        /// overwriteExisting is true and are otherwise left as they are.
        /// </summary>
        public override void Import(bool overwriteExisting = false)
        {
            // These are declared outside the try so the finally block can close whatever was
            // opened before a failure.
            SqlDataReader reader = null;
            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                try
                {
                    // If the configuration lookup or Open throws, conn is null or not open, and
                    // the finally block checks for both.
                    conn = new SqlConnection(connectionString());
                    conn.Open();

                    // The procedure takes no parameters, and every row it returns is processed;
                    // the rows must carry the columns sku, Descriptors, productName, ourPrice,
                    // height, length, weight and width.
                    cmd = new SqlCommand("CSK_Store_Product_GetAll", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        // Products are matched only by SKU; a null result sends the row down the
                        // new-product branch.
                        Models.Product product = Services.Catalogue.CatalogueService.GetProductBySku(reader["sku"].ToString());

                        if (product == null)
                        {
                            // A numeric column holding text that decimal.Parse cannot read throws
                            // FormatException, which ends the whole import at that row.
                            product = new Models.Product();
                            product.Content = "";
                            product.CreatedBy = "CskImport";
                            product.CreatedOn = DateTime.Now;
                            // The source row supplies no currency, so both new and overwritten
                            // products get the catalogue's default currency.
                            product.Currency = Services.Currency.CurrencyService.GetDefaultCurrency();
                            product.Description = reader["Descriptors"].ToString();
                            // decimal.Parse follows the current culture; a NULL (DBNull) column
                            // leaves the product's value as it is (0 on a new product).
                            product.Height = reader["height"] == DBNull.Value ? product.Height : decimal.Parse(reader["height"].ToString());
                            product.Length = reader["length"] == DBNull.Value ? product.Length : decimal.Parse(reader["length"].ToString());
                            product.Name = reader["productName"].ToString();
                            product.Price = reader["ourPrice"] == DBNull.Value ? product.Price : decimal.Parse(reader["ourPrice"].ToString());
                            product.Sku = reader["sku"].ToString();
                            product.Weight = reader["weight"] == DBNull.Value ? product.Weight : decimal.Parse(reader["weight"].ToString());
                            product.Width = reader["width"] == DBNull.Value ? product.Width : decimal.Parse(reader["width"].ToString());
                        }
                        else if (overwriteExisting)
                        {
                            // Overwriting also resets CreatedBy and CreatedOn to the import's
                            // values and clears any existing Content, so an updated product shows
                            // as freshly created.
                            product.Content = "";
                            product.CreatedBy = "CskImport";
                            product.CreatedOn = DateTime.Now;
                            product.Currency = Services.Currency.CurrencyService.GetDefaultCurrency();
                            product.Description = reader["Descriptors"].ToString();
                            product.Height = reader["height"] == DBNull.Value ? product.Height : decimal.Parse(reader["height"].ToString());
                            product.Length = reader["length"] == DBNull.Value ? product.Length : decimal.Parse(reader["length"].ToString());
                            product.Name = reader["productName"].ToString();
                            product.Price = reader["ourPrice"] == DBNull.Value ? product.Price : decimal.Parse(reader["ourPrice"].ToString());
                            product.Sku = reader["sku"].ToString();
                            product.Weight = reader["weight"] == DBNull.Value ? product.Weight : decimal.Parse(reader["weight"].ToString());
                            product.Width = reader["width"] == DBNull.Value ? product.Width : decimal.Parse(reader["width"].ToString());
                        }
                        else
                        {
                            continue;
                        }

                        // AddProduct overwrites a product that already exists (its ProductID is set).
                        Services.Catalogue.CatalogueService.AddProduct(product);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            finally
            {
                // The reader is closed first, and the connection is closed only if it was created
                // and is still open.
                if (reader != null) reader.Close();
                if (conn != null && conn.State == ConnectionState.Open) conn.Close();
            }
        }

        /// <summary>
        /// Both destination-based overloads throw for any arguments, so with this provider only the
        /// parameterless Import works.
        /// </summary>
        public override void Import(int destinationId, bool overwriteExisting = false)
        {
            throw new NotSupportedException();
        }

        public override void Import(int destinationId, string sourceFilter, bool overwriteExisting = false)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
