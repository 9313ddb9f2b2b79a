/*
 * Opens SQLite connections and creates the app's six tables.
 */
using SolvoRix.Model;
using SQLite;

namespace SolvoRix
{
    ///<Summary>
    /// ARSQLiteClientImpl
    ///</Summary>
    public class ARSQLiteClientImpl : ARSQLiteClientInterface
    {
        ///<Summary>
        /// GetConnection
        ///</Summary>
        ///<Param name='path'></Param>
        ///<Returns>SQLiteConnection</Returns>
        public SQLiteConnection GetConnection(string path)
        {
            // Each call opens a new connection to the file at path, and sqlite-net creates the
            // file if it is absent.
            return new SQLiteConnection(path);
        }

        ///<Summary>
        /// CreateTable
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>bool</Returns>
        public bool CreateTable(SQLiteConnection sqliteConnection)
        {
            // sqlite-net CreateTable creates a missing table and adds new columns to an existing
            // one, so calling this on every start keeps existing data.
            sqliteConnection.CreateTable<FeedbackEntity>();
            sqliteConnection.CreateTable<QRCodedDecoderEntity>();
            sqliteConnection.CreateTable<ReceiptsEntity>();
            sqliteConnection.CreateTable<RetailersEntity>();
            sqliteConnection.CreateTable<UserEntity>();
            sqliteConnection.CreateTable<Answer>();
            return true;
        }
    }
}
