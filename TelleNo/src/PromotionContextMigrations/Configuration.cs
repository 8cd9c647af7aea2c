/*
 * Configures Entity Framework migrations for the promotion provider's dbContext, with automatic
 * migrations enabled.
 */
namespace TelleNo.PromotionContextMigrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<Services.Promotion.StandardPromotionProvider.dbContext>
    {
        public Configuration()
        {
            // Lets model changes reach the schema without generated migration classes.
            AutomaticMigrationsEnabled = true;
        }

        protected override void Seed(Services.Promotion.StandardPromotionProvider.dbContext context)
        {
            
        }
    }
}
