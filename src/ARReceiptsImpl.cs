using SolvoRix.Model;
using SQLite;
using System;
using System.Collections.Generic;

namespace SolvoRix
{
    ///<Summary>
    /// ARReceiptsImpl
    ///</Summary>
    public class ARReceiptsImpl : ARReceiptsInterface, ARBaseInterface<ReceiptsEntity>
    {
        ///<Summary>
        /// ARReceiptsImpl
        ///</Summary>
        public ARReceiptsImpl()
        {
        }

        ///<Summary>
        /// Delete
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>int</Returns>
        public int Delete(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<ReceiptsEntity>().Delete(ReceiptsEntity => ReceiptsEntity.ReceiptId == id);
        }

        ///<Summary>
        /// Get
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>ReceiptsEntity</Returns>
        public ReceiptsEntity Get(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<ReceiptsEntity>().FirstOrDefault(ReceiptsEntity => ReceiptsEntity.ReceiptId == id);
        }

        ///<Summary>
        /// GetAll
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>IEnumerator<ReceiptsEntity></Returns>
        public IEnumerator<ReceiptsEntity> GetAll(SQLiteConnection sqliteConnection)
        {
            return sqliteConnection.Table<ReceiptsEntity>().GetEnumerator();
        }

        ///<Summary>
        /// Save
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='receipts'></Param>
        ///<Returns>int</Returns>
        public int Save(SQLiteConnection sqliteConnection, ReceiptsEntity receipts)
        {
            return sqliteConnection.Insert(receipts);
        }

        ///<Summary>
        /// Update
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='receipts'></Param>
        ///<Returns>int</Returns>
        public int Update(SQLiteConnection sqliteConnection, ReceiptsEntity receipts)
        {
            return sqliteConnection.Update(receipts);
        }
    }
}
