/*
 * Stores customers through Entity Framework behind the CustomerProvider contract. The Db property
 * keeps one context per HTTP request in HttpContext.Current.Items under "cxtCustomer", so calls
 * within one request share tracked entities. Both AddCustomer overloads insert or update depending
 * on the customer's id. Lookups return the first match or null, and update, delete and suspend
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Web;
using TelleNo.Models;

namespace TelleNo.Services.Customer
{
    internal class SqlCustomerProvider : CustomerProvider
    {
        private bool _isActive;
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
        /// An empty name falls back to "sqlCustomerProvider", and an empty description is replaced
        /// before base.Initialize stores both.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
            {
                name = "sqlCustomerProvider";
            }
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Sql Entity Customer Provider");
            }
            base.Initialize(name, config);
        }

        /// <summary>
        /// Needs a live HttpContext. The context is created on first access in a request and reused
        /// afterwards.
        /// </summary>
        private SqlCustomerProvider.dbContext Db
        {
            get
            {
                if (!HttpContext.Current.Items.Contains("cxtCustomer"))
                    HttpContext.Current.Items.Add("cxtCustomer", new SqlCustomerProvider.dbContext());
                return (SqlCustomerProvider.dbContext)HttpContext.Current.Items["cxtCustomer"];
            }
        }

        public override int AddCustomer(TelleNo.Models.Customer customer)
        {
            // An id of 0 marks the customer Added, so SaveChanges inserts it. Any other id marks
            // it Modified, so SaveChanges overwrites the existing row with all mapped values. The
            // id returned is whatever the entity holds once SaveChanges completes.
            this.Db.Entry<TelleNo.Models.Customer>(customer).State = customer.CustomerId == 0 ? EntityState.Added : EntityState.Modified;
            this.Db.SaveChanges();
            return customer.CustomerId;
        }

        public override int AddCustomer(TelleNo.Models.Customer customer, string password)
        {
            // Makes the same insert-or-update choice as the overload above.
            this.Db.Entry<TelleNo.Models.Customer>(customer).State = customer.CustomerId == 0 ? EntityState.Added : EntityState.Modified;
            this.Db.SaveChanges();
            return customer.CustomerId;
        }

        public override void UpdateCustomer(TelleNo.Models.Customer customer)
        {
            // Callers that reach this provider through CustomerService.UpdateCustomer receive this
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public override void DeleteCustomer(TelleNo.Models.Customer customer)
        {
            throw new NotSupportedException();
        }

        public override void SuspendCustomer(TelleNo.Models.Customer customer)
        {
            throw new NotSupportedException();
        }

        public override TelleNo.Models.Customer GetCustomerById(int customerId)
        {
            // FirstOrDefault gives null when no customer has this id.
            return Queryable.FirstOrDefault<TelleNo.Models.Customer>(this.Db.Customers, user => user.CustomerId == customerId);
        }

        public override TelleNo.Models.Customer GetCustomerByUserName(string userName)
        {
            // The comparison runs inside the database query, so its case sensitivity follows the
            // database collation. No match gives null.
            return Queryable.FirstOrDefault<TelleNo.Models.Customer>(this.Db.Customers, user => user.UserName == userName);
        }

        public override System.Collections.Generic.List<TelleNo.Models.Customer> GetCustomers()
        {
            // ToList runs the query at once and loads every customer row into memory.
            return Enumerable.ToList<TelleNo.Models.Customer>(this.Db.Customers);
        }

        public class dbContext : DbContext
        {
            private DbSet<TelleNo.Models.Customer> _customers;

            public DbSet<TelleNo.Models.Customer> Customers
            {
                get
                {
                    return this._customers;
                }
                set
                {
                    this._customers = value;
                }
            }

            public dbContext()
            {
                this.Database.Connection.ConnectionString = SqlCustomerProvider.dbContext.connectionString();
            }

            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
            }

            /// <summary>
            /// Reads connectionStringName from the "sqlCustomerProvider" entry, whatever Name the
            /// provider was given. A name that is not among the connection strings gives null
            /// settings and a NullReferenceException.
            /// </summary>
            private static string connectionString()
            {
                TelleNo.Config.ServicesSection serviceSection = ProviderUtils.GetServiceSection();
                ConnectionStringSettingsCollection connectionStrings = ProviderUtils.GetConnectionStrings();
                var connectionStringName = serviceSection.CustomerProviders["sqlCustomerProvider"].Parameters["connectionStringName"];
                return connectionStrings[connectionStringName].ConnectionString;
            }
        }
    }
}
