/*
 * Entity Framework code-based configuration for the MySQL provider. It swaps in a migrations
 * history context whose MigrationId and ContextKey columns are required and capped at 100 and 200
 * characters.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Migrations.History;
using MySql.Data.EntityFramework;

namespace BririFen
{
    public class MySqlConfiguration : DbConfiguration
    {
        public MySqlConfiguration()
        {
            SetHistoryContext(
             MySqlProviderInvariantName.ProviderName,
             (conn, schema) => new MySqlHistoryContext(conn, schema));
        }
    }

    public class MySqlHistoryContext : HistoryContext
    {
        public MySqlHistoryContext(
          DbConnection existingConnection,
          string defaultSchema)
          : base(existingConnection, defaultSchema)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // These two columns form the history table's key, so their lengths limit how large a
            // key MySQL must index.
            modelBuilder.Entity<HistoryRow>().Property(h => h.MigrationId).HasMaxLength(100).IsRequired();
            modelBuilder.Entity<HistoryRow>().Property(h => h.ContextKey).HasMaxLength(200).IsRequired();
        }
    }
}
