/*
 * Gives access to receipt, retailer and QR decoder data, both from the server and from the local
 * store. HTTP methods fill Constant.Url format strings with Constant.KEY and caller values, then
 * pass the URL to ARHttpService and hand back its task. The constructor opens one SQLite
 * connection to SolvoRix.db3 under the platform's local file path. Every database method reuses
 * that connection, creating a new data-access object per call and passing the connection in, so
 * the connection lives as long as the instance does.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvoRix.Utils;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace SolvoRix.Business
{
	class QRCodeBusiness : ARBaseBusiness
	{
		/// <summary>
		/// Set once in the constructor, so every database call on an instance reads and writes the
		/// same file.
		/// </summary>
		private readonly SQLiteConnection sqlConnection;
		private ARSQLiteClientInterface sqlClient;
		public QRCodeBusiness()
		{
			sqlClient = new ARSQLiteClientImpl();
			// Needs a registered platform IFileHelper to resolve the local path before any
			// database method can work.
			sqlConnection = sqlClient.GetConnection(DependencyService.Get<IFileHelper>().GetLocalFilePath("SolvoRix.db3"));
		}
		public Task<Receipts> GetDevicesReceipts(string session, string beaconId)
		{
			var httpService = new ARHttpService<Receipts>();
			// Placeholders are filled as key, session, beacon id; the values go in unescaped.
			string url = string.Format(Constant.Url.RECEIPTS_DEVICE_URL, Constant.KEY, session, beaconId);
			try
			{
				return httpService.GetData(url);
			}
			catch
			{
				return null;
			}
		}

		public async Task<QRCodedDecoder> GetQRCodedDecoder(string code)
		{
			var httpService = new ARHttpService<QRCodedDecoder>();
			// The code lands in a query string and is escaped first. For example, a&b becomes
			// a%26b, so the ampersand cannot start a new parameter.
			string url = string.Format(Constant.Url.QRCODEDECODER_URL, Uri.EscapeDataString(code));
			return await httpService.GetData(url);
		}

		public int SaveQRCodeDecoder(QRCodedDecoderEntity qrcodeddecoderEntity)
		{
			ARQRCodedDecoderInterface dbImpl = new ARQRCodedDecoderImpl();
			return dbImpl.Save(sqlConnection, qrcodeddecoderEntity);
		}
		public QRCodedDecoderEntity GetQRCodeDecoderData(string id)
		{
			ARQRCodedDecoderInterface dbImpl = new ARQRCodedDecoderImpl();
			return dbImpl.Get(sqlConnection, id);
		}
		public int DeleteQRCodedDecoder(string id)
		{
			ARQRCodedDecoderInterface dbImpl = new ARQRCodedDecoderImpl();
			return dbImpl.Delete(sqlConnection, id);
		}
		public IEnumerator<QRCodedDecoderEntity> GetAllQRCodeDecoderData()
		{
			ARQRCodedDecoderInterface dbImpl = new ARQRCodedDecoderImpl();
			return dbImpl.GetAll(sqlConnection);
		}
		public async Task<Receipts> GetReceipts(string session, string retailer_id, string device_id, string receipts_id)
		{
			var httpService = new ARHttpService<Receipts>();
			// Five placeholders, filled in order as key, session, retailer id, device id, receipt
			// id.
			string url = string.Format(Constant.Url.RECEIPTS_URL, Constant.KEY, session, retailer_id, device_id, receipts_id);
			return await httpService.GetData(url);
		}
		public int SaveReceiptsData(ReceiptsEntity receiptsEntity)
		{
			ARReceiptsInterface dbImpl = new ARReceiptsImpl();
			return dbImpl.Save(sqlConnection, receiptsEntity);
		}
		public ReceiptsEntity GetReceiptsData(string id)
		{
			ARReceiptsInterface dbImpl = new ARReceiptsImpl();
			return dbImpl.Get(sqlConnection, id);
		}
		/// <summary>
		/// True when GetByCode finds a stored decoder row for this code; false when it returns
		/// null.
		/// </summary>
		public bool GetQRCode(string code)
		{
			ARQRCodedDecoderInterface dbImpl = new ARQRCodedDecoderImpl();
			if (dbImpl.GetByCode(sqlConnection, code) != null)
			{
				return true;
			}
			return false;
		}
		public IEnumerator<ReceiptsEntity> GetSolvoRixData()
		{
			ARReceiptsInterface dbImpl = new ARReceiptsImpl();
			return dbImpl.GetAll(sqlConnection);
		}
		public int DeleteReceipt(string id)
		{
			ARReceiptsInterface dbImpl = new ARReceiptsImpl();
			return dbImpl.Delete(sqlConnection, id);
		}
		public int UpdateReceipts(ReceiptsEntity receiptEntity)
		{
			ARReceiptsInterface dbImpl = new ARReceiptsImpl();
			return dbImpl.Update(sqlConnection, receiptEntity);
		}

		public async Task<Retailers> GetRetailers(string session, string retailerId)
		{
			var httpService = new ARHttpService<Retailers>();
			// Placeholders are filled as key, session, retailer id.
			string url = string.Format(Constant.Url.RETAILERS_URL, Constant.KEY, session, retailerId);
			return await httpService.GetData(url);
		}
		public int SaveRetailers(RetailersEntity retailerEntity)
		{
			ARRetailersInterface dbImpl = new ARRetailersImpl();
			return dbImpl.Save(sqlConnection, retailerEntity);
		}
		public int UpdateRetailers(RetailersEntity retailerEntity)
		{
			ARRetailersInterface dbImpl = new ARRetailersImpl();
			return dbImpl.Update(sqlConnection, retailerEntity);
		}
		public RetailersEntity GetRetailersData(string id)
		{
			ARRetailersInterface dbImpl = new ARRetailersImpl();
			return dbImpl.Get(sqlConnection, id);
		}
		public IEnumerator<RetailersEntity> GetAllRetailersData()
		{
			ARRetailersInterface dbImpl = new ARRetailersImpl();
			return dbImpl.GetAll(sqlConnection);
		}
        public int CountIsNew()
        {
			ARRetailersInterface dbImpl = new ARRetailersImpl();
			return dbImpl.CountIsNew(sqlConnection);
		}
	}
}
