/*
 * Configures Entity Framework migrations for the transaction context, allowing automatic schema
 * updates and keeping migration classes in the TransactionContextMigrations folder; seeding adds
 * no data.
 */
namespace TelleNo.TransactionContextMigrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using TelleNo.Services.Transaction;

    internal sealed class Configuration : DbMigrationsConfiguration<SqlTransactionProvider.TransactionContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsDirectory = "TransactionContextMigrations";
        }

        protected override void Seed(SqlTransactionProvider.TransactionContext context)
        {
        }
    }
}
