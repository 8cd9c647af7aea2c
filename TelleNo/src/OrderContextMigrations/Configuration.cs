/*
 * Configures Entity Framework code-first migrations for the order provider's dbContext, with
 * automatic migrations on and migration classes kept in the OrderContextMigrations folder.
 */
namespace TelleNo.OrderContextMigrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<Services.Orders.SqlOrderProvider.dbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsDirectory = "OrderContextMigrations";
        }

        /// <summary>
        /// Runs after migrations are applied; it is empty, so no data is seeded.
        /// </summary>
        protected override void Seed(Services.Orders.SqlOrderProvider.dbContext context)
        {
            
        }
    }
}
