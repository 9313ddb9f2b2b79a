/*
 * Repository for rows in the qrcodeeddecoder table that takes the SQLite connection as a parameter
 * on each call rather than holding it. Rows are looked up and deleted by ReceiptId, the primary
 * key, or found by Code.
 */
using SolvoRix.Model;
using SQLite;
using System;
using System.Collections.Generic;

namespace SolvoRix
{
    ///<Summary>
    /// ARQRCodedDecoderImpl
    ///</Summary>
    public class ARQRCodedDecoderImpl : ARQRCodedDecoderInterface, ARBaseInterface<QRCodedDecoderEntity>
    {
        ///<Summary>
        /// GetAll
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Returns>IEnumerator<QRCodedDecoderEntity></Returns>
        public IEnumerator<QRCodedDecoderEntity> GetAll(SQLiteConnection sqliteConnection)
        {
            // Queries the whole table, and the caller walks the returned enumerator.
            return sqliteConnection.Table<QRCodedDecoderEntity>().GetEnumerator();
        }

        ///<Summary>
        /// Get
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>QRCodedDecoderEntity</Returns>
        public QRCodedDecoderEntity Get(SQLiteConnection sqliteConnection, String id)
        {
            // FirstOrDefault returns null when no row has this ReceiptId.
            return sqliteConnection.Table<QRCodedDecoderEntity>().FirstOrDefault(QRCodedDecoderEntity => QRCodedDecoderEntity.ReceiptId == id);
        }

        ///<Summary>
        /// GetByCode
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='code'></Param>
        ///<Returns>QRCodedDecoderEntity</Returns>
        public QRCodedDecoderEntity GetByCode(SQLiteConnection sqliteConnection, String code)
        {
            // Code is not a key, so several rows may share it, and the first one the query yields
            // is returned, or null if there is none.
            return sqliteConnection.Table<QRCodedDecoderEntity>().FirstOrDefault(QRCodedDecoderEntity => QRCodedDecoderEntity.Code == code);
        }

        ///<Summary>
        /// Save
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='qrCodedDecoded'></Param>
        ///<Returns>int</Returns>
        public int Save(SQLiteConnection sqliteConnection, QRCodedDecoderEntity qrCodedDecoded)
        {
            // Insert returns the number of rows added. A ReceiptId that is already present
            // violates the primary key, and sqlite-net throws.
            return sqliteConnection.Insert(qrCodedDecoded);
        }

        ///<Summary>
        /// Delete
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='id'></Param>
        ///<Returns>int</Returns>
        public int Delete(SQLiteConnection sqliteConnection, String id)
        {
            // Returns how many rows were removed, which is 0 when the id is absent.
            return sqliteConnection.Table<QRCodedDecoderEntity>().Delete(QRCodedDecoderEntity => QRCodedDecoderEntity.ReceiptId == id);
        }

        ///<Summary>
        /// Update
        ///</Summary>
        ///<Param name='sqliteConnection'></Param>
        ///<Param name='qrCodedDecoded'></Param>
        ///<Returns>int</Returns>
        public int Update(SQLiteConnection sqliteConnection, QRCodedDecoderEntity qrCodedDecoded)
        {
            // Update matches on ReceiptId. It returns 0 if no row has that id and does not insert
            // one.
            return sqliteConnection.Update(qrCodedDecoded);
        }
    }
}
