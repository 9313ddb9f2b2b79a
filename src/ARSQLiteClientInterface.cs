/*
 * Opens a SQLite connection for a file path and creates tables on one.
 */
using SQLite;
namespace SolvoRix
{
	public interface ARSQLiteClientInterface
	{
		SQLiteConnection GetConnection(string path);
		bool CreateTable(SQLiteConnection sqliteConnection);
	}
}
