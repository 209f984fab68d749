using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea
{
    /// <summary>
    /// Registers the SQLite provider with Entity Framework. The provider cannot create databases,
    /// so the schema comes from App_Data/Schema.sql (see DatabaseConfig).
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
            SetDatabaseInitializer<ApplicationDbContext>(null);
        }

        // The SQLite connection does not name its own factory, so it is answered here.
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
