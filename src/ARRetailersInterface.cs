/*
 * Extends the retailer data-access contract with CountIsNew on a supplied connection.
 */
using SQLite;
namespace SolvoRix
{
    public interface ARRetailersInterface : ARBaseInterface<RetailersEntity>
    {
        int CountIsNew(SQLiteConnection sqliteConnection);
    }
}
