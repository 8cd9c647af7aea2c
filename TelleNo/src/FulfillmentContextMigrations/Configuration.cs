/*
 * Configures Entity Framework migrations for the fulfillment dbContext: schema changes apply
 * automatically, migration files live in FulfillmentContextMigrations, and no seed data is added.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;
using static TelleNo.Services.Fulfillment.BandedFulfillmentProvider;

namespace TelleNo.FulfillmentContextMigrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<dbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsDirectory = @"FulfillmentContextMigrations";
        }

        protected override void Seed(dbContext context)
        {
        }
    }
}
