using System.Data.Linq;

namespace Yandex.Money.WP.Database
{
    /// <summary>
    /// LINQ to SQL context for locally stored payment records.
    /// </summary>
    public class OperationsDataContext : DataContext
    {
        // Pass the connection string to the base class.
        public OperationsDataContext(string connectionString)
            : base(connectionString)
        { }

        /// <summary>
        /// Public field so DataContext can populate the table at construction.
        /// </summary>
        public Table<Operation> Operations;
    }
}
