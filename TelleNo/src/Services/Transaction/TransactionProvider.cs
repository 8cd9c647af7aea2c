/*
 * Stores and looks up payment transaction records through a swappable provider. TransactionService
 * reads the service configuration once, under a lock and after a licence check. It then builds
 * every configured TransactionProvider into a type-checked collection and keeps the default one in
 * static fields, and its public methods forward to that default. SqlTransactionProvider implements
 * the operations with an Entity Framework context created once per HTTP request and shared by all
 * calls in that request.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TelleNo.Models;

namespace TelleNo.Services.Transaction
{
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Configuration.Provider;
    using System.Data.Entity.Infrastructure;
    using System.Web;

    using TelleNo.TransactionContextMigrations;

	/// <summary>
	/// Transaction Provider base class.  Implementations create, update and
	/// retrieve payment transactions.
	/// </summary>
	public abstract class TransactionProvider : ProviderBase
	{
	    /// <summary>
	    /// Implementations return the id of the stored record.
	    /// </summary>
	    public abstract int CreateTransaction(Models.Transaction transaction);

	    public abstract void UpdateTransaction(Models.Transaction transaction);

	    public abstract Models.Transaction RetrieveTransaction(int transactionId);

	    public abstract Models.Transaction RetrieveTransactionByGatewayIdentifier(string gatewayIdentifier);

	    public abstract IList<Models.Transaction> RetrieveTransactionsForOrder(int orderId);
	}

    internal class SqlTransactionProvider : TransactionProvider
    {
        /// <summary>
        /// Entity Framework context over the transactions table; its connection string comes from
        /// the service configuration rather than a constructor argument.
        /// </summary>
        public class TransactionContext : DbContext
        {
            public TransactionContext()
            {
                this.Database.Connection.ConnectionString = connectionString();
            }

            public DbSet<Models.Transaction> Transactions { get; set; }

            protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
                
            }

            static string connectionString()
            {
                var section = ProviderUtils.GetServiceSection();
               var connectStrings = ProviderUtils.GetConnectionStrings();
                // Finds the provider entry registered as sqlTransactionProvider, reads its
                // connectionStringName parameter and resolves that name among the configured
                // connection strings; a missing entry or name throws here, when the context is
                // built.
                string connectionStringName = section.TransactionProviders["sqlTransactionProvider"].Parameters["connectionStringName"];

                return connectStrings[connectionStringName].ConnectionString;
            }

        }


        TransactionContext _context;

        /// <summary>
        /// Caches one context per HTTP request in HttpContext.Items under cxtTransaction. Every
        /// provider call in the same request therefore shares its change tracking, and the context
        /// lives no longer than the request. Outside a request HttpContext.Current is null and this
        /// throws.
        /// </summary>
        TransactionContext Db
        {
            get
            {
                if (!HttpContext.Current.Items.Contains("cxtTransaction"))
                {
                    HttpContext.Current.Items.Add("cxtTransaction", new TransactionContext());
                }

                return (TransactionContext) HttpContext.Current.Items["cxtTransaction"];
            }
        }


        /// <summary>
        /// The id is read after SaveChanges, so a key generated by the database on insert is what
        /// gets returned.
        /// </summary>
        public override int CreateTransaction(Models.Transaction transaction)
        {
            Db.Transactions.Add(transaction);
            Db.SaveChanges();
            return transaction.TransactionID;
        }


        public override void UpdateTransaction(Models.Transaction transaction)
        {
            // Single throws when no stored transaction has this id, so an update requires an
            // existing record.
            var upt = Db.Transactions.Single(t => t.TransactionID == transaction.TransactionID);

            // Only these fields are copied; others on the stored record, such as the order id,
            // keep their saved values.
            upt.Amount = transaction.Amount;
            upt.AuthorizationCode = transaction.AuthorizationCode;
            upt.GatewayIdentifier = transaction.GatewayIdentifier;
            upt.ModifiedBy = transaction.ModifiedBy;
            upt.ModifiedOn = transaction.ModifiedOn;
            upt.Notes = transaction.Notes;
            upt.TransactionDate = transaction.TransactionDate;
            upt.TransactionType = transaction.TransactionType;

            // Marking the entity Modified makes SaveChanges write every column of the row, not
            // only those whose values changed.
            Db.Entry(upt).State = EntityState.Modified;
            Db.SaveChanges();
        }


        public override Models.Transaction RetrieveTransaction(int transactionId)
        {
            // Returns null when no transaction has this id.
            return Db.Transactions.FirstOrDefault(t => t.TransactionID == transactionId);
        }

        public override Models.Transaction RetrieveTransactionByGatewayIdentifier(string gatewayIdentifier)
        {
            // If several records share the identifier, whichever the query yields first is
            // returned; none gives null.
            return Db.Transactions.FirstOrDefault(t => t.GatewayIdentifier == gatewayIdentifier);
        }

        public override IList<Models.Transaction> RetrieveTransactionsForOrder(int orderId)
        {
            // Materialised with ToList so the caller gets a plain list, empty when the order has
            // no transactions.
            return Db.Transactions.Where(t => t.OrderID == orderId).ToList();
        }


        /// <summary>
        /// Initializes the provider.
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="config"/> is null.</exception>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            // An empty name falls back to sqlTransactionProvider, the same entry name
            // TransactionContext reads its connection string from.
            if (string.IsNullOrEmpty(name))
                name = "sqlTransactionProvider";

            if (string.IsNullOrEmpty(config["description"]))
            {
                // Removed before adding because NameValueCollection.Add appends to an existing
                // key, which would leave the empty value joined to the default.
                config.Remove("description");
                config.Add("description", "Sql Entity Transaction Provider");
            }

            //init ProviderBase
            base.Initialize(name, config);
        }
    }

    public class TransactionProviderCollection : ProviderCollection
    {
        /// <summary>
        /// Hides the base indexer to return a TransactionProvider, or null for an unknown name.
        /// </summary>
        public new TransactionProvider this[string name]
        {
            get { return (TransactionProvider)base[name]; }
        }


        public override void Add(ProviderBase provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            // Keeps every entry a TransactionProvider, which the typed indexer's cast relies on.
            if (!(provider is  TransactionProvider))
                throw new ArgumentException("Invalid provider type", "provider");

            base.Add(provider);
        }
    }

    /// <summary>
    /// This is a service layer for interfacing with TransactionProviders.  This layer exposes all required resources
    /// that are needed to utilize any TransactionProvider.  The end result of this system is that we can change and
    /// plugin any implementation or modify the TransactionService without having to modifiy any services
    /// or transaction tool display methods.
    /// </summary>
    public class TransactionService
    {
        /// <summary>
        /// Stays null until loading succeeds, so a failed load is retried on the next call; the
        /// lock makes the first load happen once.
        /// </summary>
        private static TransactionProvider _provider = null;
        private static TransactionProviderCollection _providers = null;
        private static object _lock = new object();

        #region Gateway

        internal static TransactionProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        internal static TransactionProvider Provider(string providerName)
        {
            LoadProviders();

            return _providers[providerName];
        }

        internal static TransactionProviderCollection Providers()
        {
            LoadProviders();

            return _providers;
        }

        private static void LoadProviders()
        {
            // No lock or licence check is needed once the default provider is loaded.
            if (_provider == null)
            {
                if (Licensing.Validate())
                {
                    lock (_lock)
                    {
                        // Rechecked under the lock in case another thread loaded the providers
                        // while this one waited.
                        if (_provider == null)
                        {
                            Config.ServicesSection eCommerceSection = ProviderUtils.GetServiceSection();

                            // Load registered providers and point _provider to the default provider
                            _providers = new TransactionProviderCollection();

                            // Each configured provider is created and initialised, and the
                            // collection's Add rejects any that is not a TransactionProvider.
                            System.Web.Configuration.ProvidersHelper.InstantiateProviders(eCommerceSection.TransactionProviders, _providers, typeof(TransactionProvider));
                            // Assigned after _providers is filled, so a non-null default always
                            // comes with a loaded collection.
                            _provider = _providers[eCommerceSection.DefaultTransactionProvider];

                            // A default name missing from the registered providers is reported
                            // here as a ProviderException.
                            if (_provider == null)
                                throw new ProviderException("Unable to load default TransactionProvider");
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }


        #endregion


        /// <summary>
        /// Each public method forwards to the default provider, loading it on first use.
        /// </summary>
        public static int CreateTransaction(Models.Transaction transaction)
        {
            return Provider().CreateTransaction(transaction);
        }

        public static void UpdateTransaction(Models.Transaction transaction)
        {
            Provider().UpdateTransaction(transaction);
        }

        public static Models.Transaction RetrieveTransaction(int transactionId)
        {
            return Provider().RetrieveTransaction(transactionId);
        }

        public static Models.Transaction RetrieveTransactionByGatewayIdentifier(string gatewayIdentifier)
        {
            return Provider().RetrieveTransactionByGatewayIdentifier(gatewayIdentifier);
        }

        public static IList<Models.Transaction> RetrieveTransactionsForOrder(int orderId)
        {
            return Provider().RetrieveTransactionsForOrder(orderId);
        }
    }


    /// <summary>
    /// ConfigurationSection for services
    /// </summary>
    class TransactionServiceSection : ConfigurationSection
    {
        /// <summary>
        /// Providers collection
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }


        /// <summary>
        /// Default provider
        /// </summary>
        [StringValidator(MinLength = 1), 
			ConfigurationProperty("defaultProvider", DefaultValue = "SqlTransactionProvider")]
        public string DefaultProvider
        {
            // Returns SqlTransactionProvider when the attribute is absent; the validator rejects
            // an empty name.
            get { return Convert.ToString(base["defaultProvider"]); }
            set { base["defaultProvider"] = value; }
        }
    }
}
