/*
 * LINQ to SQL context that exposes the Shop table of a local database opened by connection string.
 */
using System.Data.Linq;

namespace Yandex.Money.WP.Database
{
    public class ShopsDataContext : DataContext
    {
        public Table<Shop> Shops;

        public ShopsDataContext(string connectionString)
            : base(connectionString)
        { }
    }
}
