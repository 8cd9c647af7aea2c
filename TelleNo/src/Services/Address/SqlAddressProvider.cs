/*
 * Stores and reads customer addresses through Entity Framework. When a new or updated address
 * takes over the billing or shipping default, the old default is cleared. Every method uses one
 * context that lives for the current HTTP request, so an entity loaded by one call stays tracked
 * for later calls in that request. The create and update methods first look up the user's current
 * defaults. When the incoming address takes a default over, they clear the old flag and save both
 * together, and a final save covers every other case. The nested context reads its connection
 * string from the services configuration section.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Web;
using TelleNo.Models;
using TelleNo.Services.Address;
using belvoVel.Services;
using belvoVel.Services.Security;

namespace TelleNo.Services.Address
{
    using Customer = TelleNo.Models.Customer;
    internal class SqlAddressProvider : AddressProvider
    {
        private bool isActive;

        /// <summary>
        /// Creates the context the first time it is used in a request and stores it in
        /// HttpContext.Current.Items under "cxtAddress". Later calls in the same request get that
        /// same instance back. A current HTTP request is required.
        /// </summary>
        private SqlAddressProvider.dbContext Db
        {
            get
            {
                if (!HttpContext.Current.Items.Contains(("cxtAddress")))
                    HttpContext.Current.Items.Add("cxtAddress", new SqlAddressProvider.dbContext());
                return (SqlAddressProvider.dbContext) HttpContext.Current.Items["cxtAddress"];
            }
        }

        public override bool IsActive
        {
            get { return this.isActive; }
            set { this.isActive = value; }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
                name = "sqlAddressProvider";
            // A missing or empty description is replaced before base.Initialize runs, because the
            // base reads the description from config. Remove comes first because
            // NameValueCollection.Add on an existing key appends a second value instead of
            // replacing it.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Sql Entity Address Provider");
            }
            base.Initialize(name, config);
        }

        public override TelleNo.Models.Address GetAddress(int addressId)
        {
            // Find checks the entities this request's context already tracks before querying the
            // database, and returns null when no row has that key.
            return this.Db.Addresses.Find(addressId);
        }

        public override IEnumerable<TelleNo.Models.Address> GetAllAddresses()
        {
            // Returns the DbSet itself, so each enumeration runs a fresh query against the
            // request's context.
            return this.Db.Addresses;
        }

        public override IEnumerable<TelleNo.Models.Address> GetCurrentCustomerAddresses()
        {
            var uName = SecurityService.GetCurrentUser();
            // The query is deferred; it runs when the caller enumerates it, with the user name
            // captured at call time.
            return this.Db.Addresses.Where((a => (a.UserName == uName)));
        }

        public override IEnumerable<TelleNo.Models.Address> GetCustomerAddresses(Guid userId)
        {
            // Addresses are matched by user name, not by user ID, so the membership user is looked
            // up only to get its name.
            var uName = System.Web.Security.Membership.GetUser(userId).UserName;
            return this.Db.Addresses.Where((a => (a.UserName == uName)));
        }

        public override IEnumerable<TelleNo.Models.Address> GetCustomerAddresses(string userName)
        {
            return this.Db.Addresses.Where((a => (a.UserName == userName)));
        }

        public override TelleNo.Models.Address GetCurrentCustomerDefaultBillingAddress()
        {
            var uName = SecurityService.GetCurrentUser();
            // Both Where filters compose into one query. FirstOrDefault returns null when the user
            // has no billing default.
            return this.Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsBillingDefault == true)).FirstOrDefault();
        }

        public override TelleNo.Models.Address GetCurrentCustomerDefaultShippingAddress()
        {
            var uName = SecurityService.GetCurrentUser();
            return this.Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsShippingDefault == true)).FirstOrDefault();
        }

        public override TelleNo.Models.Address CreateAddress(bool isBillingDefault, bool isShippingDefault, string userName, string firstName, string lastName, string phone, 
            string address1, string address2, string city, string countyState, string country, string zipCode, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
        {
            // Both defaults are read before the new address is tracked, so neither lookup can
            // return the address being created.
            var currentDefaultShipping = Db.Addresses.Where((a => (a.UserName == userName))).Where((a => a.IsShippingDefault == true)).FirstOrDefault();
            var currentDefaultBilling = Db.Addresses.Where((a => (a.UserName == userName))).Where((a => a.IsBillingDefault == true)).FirstOrDefault();

            var address = new TelleNo.Models.Address
            {
                IsBillingDefault = isBillingDefault,
                IsShippingDefault = isShippingDefault,
                UserName = userName,
                FirstName = firstName,
                LastName = lastName,
                Phone = phone,
                Address1 = address1,
                Address2 = address2,
                City = city,
                CountyState = countyState,
                Country = country,
                ZipCode = zipCode,
                CreatedOn = createdOn,
                CreatedBy = createdBy,
                ModifiedOn = modifiedOn,
                ModifiedBy = modifiedBy
            };
            if (address.IsBillingDefault)
            {
                if (currentDefaultBilling != null)
                {
                    // Adding the address and clearing the old flag before one SaveChanges writes
                    // both changes together. Example: user has address 5 as billing default; a new
                    // billing-default address is inserted and 5 is set to false in the same save.
                    if (address.AddressID != currentDefaultBilling.AddressID)
                    {
                        Db.Addresses.Add(address);
                        currentDefaultBilling.IsBillingDefault = false;
                        Db.SaveChanges();
                    }
                }
                
            }

            if (address.IsShippingDefault)
            {
                if (currentDefaultShipping != null)
                {
                    if (address.AddressID != currentDefaultShipping.AddressID)
                    {
                        // The billing branch may have added and saved this address already,
                        // leaving it tracked. Example: an address that takes both defaults is
                        // inserted by the billing branch, so this branch only clears the old
                        // shipping flag.
                        if (Db.Entry(address).State == EntityState.Detached) Db.Addresses.Add(address);
                        currentDefaultShipping.IsShippingDefault = false;
                        Db.SaveChanges();
                    }
                }

            }

            // An address saved above as the new default is stored already; adding it again would
            // insert a copy.
            if (Db.Entry(address).State == EntityState.Detached) Db.Addresses.Add(address);
            // When a branch above already saved, this call has nothing new to write. Otherwise it
            // inserts the address, as with a user's first address or one taking no default.
            Db.SaveChanges();

            return address;
        }

        public override TelleNo.Models.Address CreateAddress(TelleNo.Models.Address address)
        {
            // Same steps as the field-by-field overload, but the defaults looked up belong to the
            // signed-in user, not to address.UserName.
            var uName = SecurityService.GetCurrentUser();
            var currentDefaultShipping = Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsShippingDefault == true)).FirstOrDefault();
            var currentDefaultBilling = Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsBillingDefault == true)).FirstOrDefault();

            if (address.IsBillingDefault)
            {
                if (currentDefaultBilling != null)
                {
                    if (address.AddressID != currentDefaultBilling.AddressID)
                    {
                        Db.Addresses.Add(address);
                        currentDefaultBilling.IsBillingDefault = false;
                        Db.SaveChanges();
                    }
                }

            }

            if (address.IsShippingDefault)
            {
                if (currentDefaultShipping != null)
                {
                    if (address.AddressID != currentDefaultShipping.AddressID)
                    {
                        if (Db.Entry(address).State == EntityState.Detached) Db.Addresses.Add(address);
                        currentDefaultShipping.IsShippingDefault = false;
                        Db.SaveChanges();
                    }
                }

            }

            // An address saved above as the new default is stored already; adding it again would
            // insert a copy.
            if (Db.Entry(address).State == EntityState.Detached) Db.Addresses.Add(address);
            Db.SaveChanges();

            return address;
        }

        public override void DeleteAddress(TelleNo.Models.Address address)
        {
            // The stored row is fetched by key so that Remove gets the instance this context
            // tracks rather than the one passed in.
            TelleNo.Models.Address storedAddress = this.Db.Addresses.Find(address.AddressID);
            this.Db.Addresses.Remove(storedAddress);
            this.Db.SaveChanges();
        }

        public override void DeleteAddress(int addressId)
        {
            TelleNo.Models.Address address = this.Db.Addresses.Find(addressId);
            this.Db.Addresses.Remove(address);
            this.Db.SaveChanges();
        }

        public override void UpdateAddress(TelleNo.Models.Address address)
        {
            var uName = SecurityService.GetCurrentUser();
            // The address itself is left out of the defaults looked up here, so the context does not
            // load a second copy of it under the same key before it is attached below.
            var currentDefaultShipping = Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsShippingDefault == true && a.AddressID != address.AddressID)).FirstOrDefault();
            var currentDefaultBilling = Db.Addresses.Where((a => (a.UserName == uName))).Where((a => a.IsBillingDefault == true && a.AddressID != address.AddressID)).FirstOrDefault();

            if (address.IsBillingDefault)
            {
                if (currentDefaultBilling != null)
                {
                    if (address.AddressID != currentDefaultBilling.AddressID)
                    {
                        // Setting the state to Modified attaches the passed address and marks all
                        // its properties for update. It is then saved together with the cleared
                        // flag on the old default.
                        Db.Entry(address).State = EntityState.Modified;
                        currentDefaultBilling.IsBillingDefault = false;
                        Db.SaveChanges();
                    }
                }

            }

            if (address.IsShippingDefault)
            {
                if (currentDefaultShipping != null)
                {
                    if (address.AddressID != currentDefaultShipping.AddressID)
                    {
                        Db.Entry(address).State = EntityState.Modified;
                        currentDefaultShipping.IsShippingDefault = false;
                        Db.SaveChanges();
                    }
                }

            }

            // Covers the case where no default changed hands. After an earlier save in this
            // method, marking it Modified again writes the row a second time.
            Db.Entry(address).State = EntityState.Modified;
            Db.SaveChanges();
        }

        public class dbContext : DbContext
        {
            /// <summary>
            /// DbContext fills DbSet properties that have public setters when it is constructed, so
            /// these fields are set without any code here.
            /// </summary>
            private DbSet<TelleNo.Models.Address> addresses;
            private DbSet<Customer> customers;

            public DbSet<TelleNo.Models.Address> Addresses
            {
                get
                {
                    return this.addresses;
                }
                set
                {
                    this.addresses = value;
                }
            }

            public DbSet<Customer> Customers
            {
                get
                {
                    return this.customers;
                }
                set
                {
                    this.customers = value;
                }
            }

            public dbContext()
            {
                // The connection string is applied in the constructor, before any query can open
                // the connection.
                this.Database.Connection.ConnectionString = SqlAddressProvider.dbContext.connectionString();
            }

            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
            }

            private static string connectionString()
            {
                TelleNo.Config.ServicesSection section = ProviderUtils.GetServiceSection();
                ConnectionStringSettingsCollection connectionStrings = ProviderUtils.GetConnectionStrings();
                // Always reads the "sqlAddressProvider" entry, whatever name Initialize received.
                // A missing entry or connection string name fails here, the first time a request
                // creates the context.
                string key = section.AddressProviders["sqlAddressProvider"].Parameters["connectionStringName"];
                return connectionStrings[key].ConnectionString;
            }
        }
    }
}
