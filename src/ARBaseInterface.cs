/*
 * Generic data-access contract in which every operation takes a caller-supplied SQLite connection;
 * Save, Delete and Update return an int.
 */
using System.Collections.Generic;
using SQLite;

namespace SolvoRix
{
	public interface ARBaseInterface<T>
	{
		IEnumerator<T> GetAll(SQLiteConnection sqliteConnection);
		T Get(SQLiteConnection sqliteConnection, string id);
		int Save(SQLiteConnection sqliteConnection, T t);
		int Delete(SQLiteConnection sqliteConnection, string id);
		int Update(SQLiteConnection sqliteConnection, T t);
	}
}
