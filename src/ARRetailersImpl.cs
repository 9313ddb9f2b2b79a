/*
 * Repository for the retailers table keyed by RetailerId, plus a count of new retailers that have
 * an engagement URL. Each method runs against the connection it is given.
 */
using SolvoRix.Model;
using SQLite;
using System;
using System.Collections.Generic;

namespace SolvoRix
{
    ///<Summary>
    /// ARRetailersImpl
    ///</Summary>
    public class ARRetailersImpl : ARRetailersInterface, ARBaseInterface<RetailersEntity>
    {
        /// <summary>
        /// Counts retailers flagged new that also carry a non-empty EngagementUrl. For example,
        /// three new rows where one has a null URL and one has '' give 1.
        /// </summary>
        public int CountIsNew(SQLiteConnection sqliteConnection)
        {
            // IsNew is a bool that sqlite-net stores as an integer, so true compares equal to 1.
            // The table name must match the Table attribute on RetailersEntity.
            return sqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM retailers where IsNew = 1 AND EngagementUrl IS NOT NULL AND EngagementUrl!=''");
        }

        ///<Summary>
        /// Delete
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>int</Returns>
        public int Delete(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<RetailersEntity>().Delete(RetailersEntity => RetailersEntity.RetailerId == id);
        }

        ///<Summary>
        /// Get
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>RetailersEntity</Returns>
        public RetailersEntity Get(SQLiteConnection sqliteConnection, String id)
        {
            // Returns null when no retailer has this id.
            return sqliteConnection.Table<RetailersEntity>().FirstOrDefault(RetailersEntity => RetailersEntity.RetailerId == id);
        }

        ///<Summary>
        /// GetAll
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>IEnumerator<RetailersEntity></Returns>
        public IEnumerator<RetailersEntity> GetAll(SQLiteConnection sqliteConnection)
        {
            return sqliteConnection.Table<RetailersEntity>().GetEnumerator();
        }

        ///<Summary>
        /// Save
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='retailers'></Param>
        ///<Returns>int</Returns>
        public int Save(SQLiteConnection sqliteConnection, RetailersEntity retailers)
        {
            // Throws on an existing RetailerId because it is the primary key; Update is the call
            // that changes existing rows.
            return sqliteConnection.Insert(retailers);
        }

        ///<Summary>
        /// Update
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='retailers'></Param>
        ///<Returns>int</Returns>
        public int Update(SQLiteConnection sqliteConnection, RetailersEntity retailers)
        {
            return sqliteConnection.Update(retailers);
        }
    }
}
