/*
 * Serves currency records from a database through Entity Framework, behind the CurrencyProvider
 * contract. Every call goes through the Db property, which keeps one context per HTTP request in
 * HttpContext.Current.Items. All calls in a request therefore share tracked entities, and
 * SaveChanges commits whatever that context holds. Lookups that miss fall back to the currency
 * whose ISO code is configured as defaultCurrency for this provider's name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using TelleNo.Models;
using System.Configuration;

namespace TelleNo.Services.Currency
{
    internal class SqlCurrencyProvider : CurrencyProvider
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
        /// Creates the context on first use in a request and reuses it afterwards. It needs a live
        /// HttpContext, and any other code that reads the key "cxtCurrency" gets this same
        /// instance.
        /// </summary>
        private SqlCurrencyProvider.dbContext Db
        {
            get
            {
                if (!HttpContext.Current.Items.Contains("cxtCurrency"))
                    HttpContext.Current.Items.Add("cxtCurrency", new SqlCurrencyProvider.dbContext());
                return (SqlCurrencyProvider.dbContext)HttpContext.Current.Items["cxtCurrency"];
            }
        }

        /// <summary>
        /// An empty name falls back to "sqlCurrencyProvider", and a missing or empty description is
        /// replaced before base.Initialize stores both.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
            {
                name = "sqlCurrencyProvider";
            }
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Sql Entity Currency Provider");
            }
            base.Initialize(name, config);
        }

        /// <summary>
        /// Read from this provider's CurrencyProviders entry, looked up by Name, and then cached.
        /// An empty configured value is never cached, so the lookup repeats on each access.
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
        /// Returns the context's DbSet itself, so the query runs each time the result is
        /// enumerated, against the request's shared context.
        /// </summary>
        public override IEnumerable<TelleNo.Models.Currency> GetCurrencies()
        {
            return this.Db.Currencies;
        }

        public override TelleNo.Models.Currency GetCurrency(int currencyID)
        {
            TelleNo.Models.Currency currency = this.Db.Currencies.Find(currencyID);
            // Marking the tracked entity Unchanged means a later SaveChanges on the shared context
            // will not write it.
            if (currency != null)
                this.Db.Entry<TelleNo.Models.Currency>(currency).State = EntityState.Unchanged;
            // An unknown id yields the default currency rather than null. The result is null only
            // when the default currency's row is missing too.
            if (currency == null)
                currency = this.GetCurrencyByIso(this.DefaultCurrency);
            return currency;
        }

        public override TelleNo.Models.Currency GetCurrencyByIso(string isoCode)
        {
            // SingleOrDefault gives null when no row has this ISO code (and throws when more than
            // one has); an unknown code then falls back to the default currency.
            TelleNo.Models.Currency currency = Queryable.SingleOrDefault<TelleNo.Models.Currency>(this.Db.Currencies, c => c.IsoCode == isoCode);
            if (currency != null)
                this.Db.Entry<TelleNo.Models.Currency>(currency).State = EntityState.Unchanged;
            // The inequality stops the recursion. With default "EUR", a lookup of "XYZ" that
            // misses calls itself once with "EUR"; if that also misses, isoCode equals the default
            // and null is returned.
            if (currency == null && isoCode != this.DefaultCurrency)
                currency = this.GetCurrencyByIso(this.DefaultCurrency);
            return currency;
        }

        public override TelleNo.Models.Currency GetDefaultCurrency()
        {
            return this.GetCurrencyByIso(this.DefaultCurrency);
        }

        public override void UpdateCurrency(int currencyID, string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate)
        {
            // Find returns null for an unknown id, and the first assignment then throws
            // NullReferenceException.
            TelleNo.Models.Currency entity = this.Db.Currencies.Find(currencyID);
            entity.Name = name;
            entity.IsoCode = isoCode;
            entity.Symbol = symbol;
            entity.HtmlSymbol = htmlSymbol;
            entity.ExchangeRate = exchangeRate;
            // Marking the entity Modified makes SaveChanges write every mapped column, not only
            // the ones whose values changed.
            this.Db.Entry<TelleNo.Models.Currency>(entity).State = EntityState.Modified;
            this.Db.SaveChanges();
        }

        public override int AddCurrency(string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate)
        {
            TelleNo.Models.Currency currency = new TelleNo.Models.Currency()
            {
                Name = name,
                IsoCode = isoCode,
                Symbol = symbol,
                HtmlSymbol = htmlSymbol,
                ExchangeRate = exchangeRate
            };
            this.Db.Currencies.Add(currency);
            // Returns the number of entries SaveChanges wrote, not the new currency's key. That is
            // 1 for this insert alone, but more if other changes are pending on the shared request
            // context.
            return this.Db.SaveChanges();
        }

        public override void DeleteCurrency(int currencyID)
        {
            TelleNo.Models.Currency entity = this.Db.Currencies.Find(currencyID);
            // An unknown id makes Find return null, and Remove then throws.
            this.Db.Currencies.Remove(entity);
            this.Db.SaveChanges();
        }

        public class dbContext : DbContext
        {
            private DbSet<TelleNo.Models.Currency> _currencies;

            public DbSet<TelleNo.Models.Currency> Currencies
            {
                get
                {
                    return this._currencies;
                }
                set
                {
                    this._currencies = value;
                }
            }

            /// <summary>
            /// Replaces the connection string on the context's connection with the configured one
            /// before any query runs.
            /// </summary>
            public dbContext()
            {
                this.Database.Connection.ConnectionString = SqlCurrencyProvider.dbContext.connectionString();
            }

            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
            }

            /// <summary>
            /// Always reads connectionStringName from the "sqlCurrencyProvider" entry, whatever
            /// Name the provider was given, and then resolves it among the connection strings. A
            /// name that is not present gives null settings and a NullReferenceException.
            /// </summary>
            private static string connectionString()
            {
                TelleNo.Config.ServicesSection serviceSection = ProviderUtils.GetServiceSection();
                ConnectionStringSettingsCollection connectionStrings = ProviderUtils.GetConnectionStrings();
                var connectionStringName = serviceSection.CurrencyProviders["sqlCurrencyProvider"].Parameters["connectionStringName"];
                return connectionStrings[connectionStringName].ConnectionString;
            }
        }
    }
}
