namespace TelleNo.Services.Fulfillment
{
    using System;
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.Collections.Specialized;
    using System.Data.Entity;
    using System.Linq;
    using System.Web;

    using TelleNo.Config;
    using TelleNo.Models;

    using belvoVel.Services;
    using ProviderUtils = TelleNo.Services.ProviderUtils;

    /// <summary>
    /// Shipping rates are stored in the database as weight bands and order-value bands. Each HTTP
    /// request gets its own context, shared by the calls made in that request.
    /// </summary>
    internal class BandedFulfillmentProvider : FulfillmentProvider
    {
        /// <summary>
        /// See description for FulfillmentProvider.IsActive
        /// </summary>
        private bool _isActive;
        public override bool IsActive { get { return _isActive; } set { _isActive = value; } }

        /// <summary>
        /// Gets db Context: one per request, cached in HttpContext.Items under "cxtFulfillment"
        /// </summary>
        private dbContext Db
        {
            get
            {
                if (!HttpContext.Current.Items.Contains("cxtFulfillment"))
                    HttpContext.Current.Items.Add("cxtFulfillment", new dbContext());
                return (dbContext)HttpContext.Current.Items["cxtFulfillment"];
            }
        }

        /// <summary>
        /// Initializes shipping options provider
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null) throw new ArgumentNullException("config");
            // Falls back to the same key that connectionString() reads from the services section,
            // so a custom name still reads that entry.
            if (string.IsNullOrEmpty(name)) name = "bandedFulfillmentProvider";
            if (string.IsNullOrEmpty(config["description"]))
            {
                // Remove comes before Add because NameValueCollection.Add appends to an existing
                // key instead of replacing it.
                config.Remove("description"); config.Add("description", "Banded Fulfillment Provider");
            }

            base.Initialize(name, config);
        }

        /// <summary>
        /// Gets list of shipping options per given country and package information
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public override IEnumerable<FulfillmentOption> GetShippingOptions(PackageInfo package)
        {
            // Bands are half-open, with the lower limit inclusive and the upper limit exclusive.
            // For example, with bands 0–5 and 5–10, a weight of 5 falls only in the second band.
            // The same rule applies to the value limits.
            return Db.FulfillmentOptions.Where(o =>
                        o.LowerBandLimit <= package.Weight &&
                        o.UpperBandLimit > package.Weight &&
                        o.Zone.ToString() == package.ToCountryCode &&
                        (o.LowerTotalLimit <= package.Value && o.UpperTotalLimit > package.Value));
        }

        /// <summary>
        /// Unlike the overload above, this one does not filter by order value. A null restriction
        /// throws NullReferenceException.
        /// </summary>
        public override IEnumerable<FulfillmentOption> GetShippingOptions(PackageInfo package, FulfillmentRestriction restriction)
        {
            var options = new List<FulfillmentOption>();

            switch (restriction.TypeRestriction)
            {
                case FulfillmentType.Ground:
                    return Db.FulfillmentOptions.Where(o =>
                        o.LowerBandLimit <= package.Weight &&
                        o.UpperBandLimit > package.Weight &&
                        o.Zone.ToString() == package.ToCountryCode &&
                        o.IsGroundOnly == true);

                case FulfillmentType.Air:
                    return Db.FulfillmentOptions.Where(o =>
                        o.LowerBandLimit <= package.Weight &&
                        o.UpperBandLimit > package.Weight &&
                        o.Zone.ToString() == package.ToCountryCode &&
                        o.IsAirOnly == true);

                case FulfillmentType.Download:
                    return Db.FulfillmentOptions.Where(o =>
                        o.LowerBandLimit <= package.Weight &&
                        o.UpperBandLimit > package.Weight &&
                        o.Zone.ToString() == package.ToCountryCode &&
                        o.IsDownloadOnly == true);

                // Any other restriction type yields an empty list, not null.
                default: return options;
            }
        }

        /// <summary>
        /// Adds shipping rule
        /// </summary>
        /// <param name="option"></param>
        /// <param name="providerArgs"></param>
        public override void AddShippingOption(FulfillmentOption option, ProviderArguments providerArgs)
        {
            // set timestamps
            option.ModifiedOn = System.DateTime.Now;
            // CreatedOn is set only for a new option; an existing one keeps its own.
            if (option.FulfillmentOptionID == 0) option.CreatedOn = System.DateTime.Now;
            // An ID of 0 means the option is not saved yet, so it is inserted. Any other ID
            // overwrites the existing row.
            Db.Entry(option).State = option.FulfillmentOptionID == 0 ?
                System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;

            // save
            Db.SaveChanges();
        }

        /// <summary>
        /// Updates shipping option
        /// </summary>
        /// <param name="optionId"></param>
        /// <param name="rate"></param>
        /// <param name="postalZoneId"></param>
        /// <param name="providerArgs"></param>
        public override void UpdateShippingOption(int optionId, decimal rate, int postalZoneId, ProviderArguments providerArgs)
        {
            // Single throws if no option has this ID.
            var option = Db.FulfillmentOptions.Single(o => o.FulfillmentOptionID == optionId);
            option.Rate = rate;
            option.ModifiedOn = System.DateTime.Now;
            // The entity was loaded from the database, so its ID is non-zero and this always marks
            // it Modified.
            Db.Entry(option).State = option.FulfillmentOptionID == 0 ?
                System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;

            // save
            Db.SaveChanges();
        }

        /// <summary>
        /// Deletes shipping option
        /// </summary>
        /// <param name="optionId"></param>
        public override void DeleteShippingOption(int optionId)
        {
            // Single throws when the ID is unknown, so deleting a missing option fails instead of
            // doing nothing.
            var option = Db.FulfillmentOptions.Single(o => o.FulfillmentOptionID == optionId);
            Db.FulfillmentOptions.Remove(option);
            Db.SaveChanges();
        }

        public class dbContext : DbContext
        {
            public dbContext()
            {
                // The connection string is set on each construction, read from configuration
                // rather than from a name passed to the base constructor.
                base.Database.Connection.ConnectionString = connectionString();
            }

            protected override void OnModelCreating(DbModelBuilder modelBuilder)
            {
                base.OnModelCreating(modelBuilder);
            }

            public DbSet<FulfillmentOption> FulfillmentOptions { get; set; }
            public DbSet<FulfillmentRestriction> FulfillmentRestrictions { get; set; }

            /// <summary>
            /// Gets the connection string from servicesSection configuration
            /// </summary>
            /// <returns></returns>
            private string connectionString()
            {
                var sect = ProviderUtils.GetServiceSection();
                var conns = ProviderUtils.GetConnectionStrings();
                // Throws if the bandedFulfillmentProvider entry or its connectionStringName
                // parameter is missing from the services section.
                var conName = sect.FulfillmentProviders["bandedFulfillmentProvider"].Parameters["connectionStringName"];
                return conns[conName].ConnectionString;
            }
        }
    }
}
