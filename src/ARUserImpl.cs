using SolvoRix.Model;
using SQLite;
using System;
using System.Collections.Generic;

namespace SolvoRix
{
    ///<Summary>
    /// ARUserImpl
    ///</Summary>
    public class ARUserImpl : ARUserInterface, ARBaseInterface<UserEntity>
    {
        ///<Summary>
        /// Delete
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>int</Returns>
        public int Delete(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<UserEntity>().Delete(UserEntity => UserEntity.UuId == id);
        }

        ///<Summary>
        /// Get
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>UserEntity</Returns>
        public UserEntity Get(SQLiteConnection sqliteConnection, String id)
        {
            return sqliteConnection.Table<UserEntity>().FirstOrDefault(UserEntity => UserEntity.UuId == id);
        }

        ///<Summary>
        /// GetAll
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>IEnumerator<UserEntity></Returns>
        public IEnumerator<UserEntity> GetAll(SQLiteConnection sqliteConnection)
        {
            return sqliteConnection.Table<UserEntity>().GetEnumerator();
        }

        ///<Summary>
        /// Save
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='user'></Param>
        ///<Returns>int</Returns>
        public int Save(SQLiteConnection sqliteConnection, UserEntity user)
        {
            return sqliteConnection.Insert(user);
        }

        ///<Summary>
        /// Update
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='user'></Param>
        ///<Returns>int</Returns>
        public int Update(SQLiteConnection sqliteConnection, UserEntity user)
        {
            return sqliteConnection.Update(user);
        }
    }
}
