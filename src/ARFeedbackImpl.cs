using SolvoRix.Model;
using SQLite;
using System;
using System.Collections.Generic;

namespace SolvoRix
{
    ///<Summary>
    /// ARFeedbackImpl
    ///</Summary>
    public class ARFeedbackImpl : ARFeedbackInterface, ARBaseInterface<FeedbackEntity>
    {
        ///<Summary>
        /// GetAll
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>IEnumerator<FeedbackEntity></Returns>
        public IEnumerator<FeedbackEntity> GetAll(SQLiteConnection sqliteConnection)
        {
            return sqliteConnection.Table<FeedbackEntity>().GetEnumerator();
        }

        ///<Summary>
        /// Get
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>FeedbackEntity</Returns>
        public FeedbackEntity Get(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<FeedbackEntity>().FirstOrDefault(FeedbackEntity => FeedbackEntity.Id == id);
        }

        ///<Summary>
        /// Save
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='feedback'></Param>
        ///<Returns>int</Returns>
        public int Save(SQLiteConnection sqliteConnection, FeedbackEntity feedback)
        {
            return sqliteConnection.Insert(feedback);
        }

        ///<Summary>
        /// Delete
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>int</Returns>
        public int Delete(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<FeedbackEntity>().Delete(FeedbackEntity => FeedbackEntity.Id == id);
        }

        ///<Summary>
        /// Update
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='feedback'></Param>
        ///<Returns>int</Returns>
        public int Update(SQLiteConnection sqliteConnection, FeedbackEntity feedback)
        {
            return sqliteConnection.Update(feedback);
        }
    }
}
