/*
 * Copies receipts and retailers from an older local database into the current one, but only when
 * the platform reports a path for the old file. CheckDataTransfer opens that file, stores the
 * connection in the shared field, and then reads either the iOS-shaped tables or the
 * Android-shaped tables, depending on the runtime platform. Each branch first folds all tag rows
 * into a per-receipt map of Business and Personal flags. It then walks the receipts, turning each
 * receipt's map into a JSON tag string, and finally walks the retailers. Every row is written
 * through one QRCodeBusiness, which uses its own connection to SolvoRix.db3. The old-database
 * connection is closed at the end.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SolvoRix.Entities;
using SolvoRix.Utils;
using SQLite;
using Xamarin.Forms;

namespace SolvoRix.Business
{
    public class TransferDataBusiness
    {
        /// <summary>
        /// Connection to the old database. TransferDataForIOS reads through it, so
        /// CheckDataTransfer must assign it first.
        /// </summary>
        SQLiteConnection sqlConnection;

		/// <summary>
		/// Builds the tags JSON by concatenation. A comma is appended only after the Business
		/// entry, so the array is well formed only when Business precedes Personal, which both
		/// callers ensure by inserting Business first. Example: Business false and Personal true
		/// give {"tags":[{"key":"Business","value":false},{"key":"Personal","value":true}]}.
		/// </summary>
		string ConvertTag(Dictionary<string, bool> listTag)
        {
   
            string tags = "{\"tags\":[";
            foreach (var item in listTag)
            {
                tags += "{\"key\":\"" + item.Key + "\",";
                // bool.ToString yields True or False; lowering it makes a JSON literal.
                tags += "\"value\":" + item.Value.ToString().ToLower() + "}";
                if (item.Key.Equals("Business"))
                {
                    tags += ",";
                }
            }

            tags += "]}";
            return tags;
        }
        /// <summary>
        /// Requires sqlConnection to be open on the old database. All tag rows are grouped before
        /// receipts are read, so each receipt can look up its combined flags by ZPK.
        /// </summary>
        void TransferDataForIOS(QRCodeBusiness business)
        {
            IEnumerator<IOSReceiptsEntity> receipts = sqlConnection.Table<IOSReceiptsEntity>().GetEnumerator();
            IEnumerator<IOSRetailerEntity> retailers = sqlConnection.Table<IOSRetailerEntity>().GetEnumerator();
            IEnumerator<IOSTagEntity> tagEntities = sqlConnection.Table<IOSTagEntity>().GetEnumerator();
            // Keyed by the receipt's ZPK; each value always holds both the Business and the
            // Personal flag.
            Dictionary<int, Dictionary<string, bool>> newDict = new Dictionary<int, Dictionary<string, bool>>();

            while (tagEntities.MoveNext())
            {
                IOSTagEntity item = tagEntities.Current;
                // A repeat receipt keeps its earlier flag and sets the new one. For example, tag
                // rows 1 and 0 for the same receipt end with both flags true.
                if (newDict.ContainsKey(item.ReceiptId))
                {
                    var temp = newDict[item.ReceiptId];
                    // Tag 1 means Personal; any other value means Business.
                    if (item.Tag == 1)
                    {
                        temp["Personal"] = true;
                    }
                    else
                    {
                        temp["Business"] = true;
                    }
                    newDict[item.ReceiptId] = temp;
                }
                else
                {
                    // First row for a receipt adds both keys, Business first, which ConvertTag's
                    // comma placement depends on.
                    var temp = new Dictionary<string, bool>();
                    if (item.Tag == 1)
                    {
                        temp.Add("Business", false);
                        temp.Add("Personal", true);
                    }
                    else
                    {
                        temp.Add("Business", true);
                        temp.Add("Personal", false);
                    }
                    newDict.Add(item.ReceiptId, temp);
                }
            }
            IOSReceiptsEntity receipt = null;
            DateTime date;
            string tag = "";
            while (receipts.MoveNext())
            {
                receipt = receipts.Current;
                if (newDict.ContainsKey(receipt.ZPK))
                {
                    tag = ConvertTag(newDict[receipt.ZPK]);
                }
                else
                {
                    // A receipt with no tag rows gets an empty Tag, not JSON_TAG_DEFAULT.
                    tag = "";
                }
                // Upload is a number that the platform helper turns into a DateTime. The save
                // below rewrites it as yyyy-MM-dd HH:mm:ss in the invariant culture.
                date = DependencyService.Get<IFileHelper>().StringToDateTime(receipt.Upload);

                // Local image paths start empty in the new row.
                business.SaveReceiptsData(new ReceiptsEntity()
                {
                    RetailerId = receipt.RetailerId,
                    DeviceId = receipt.DeviceId,
                    ReceiptId = receipt.ReceiptId,
                    Url = receipt.Url,
                    BackUrl = receipt.BackUrl,
                    Uploaded = date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    UrlLocal = "",
                    BackUrlLocal = "",
                    Tag = tag
                });
            }
            IOSRetailerEntity retailer = null;
            while (retailers.MoveNext())
            {
                retailer = retailers.Current;
                // UpdatedEngage 1 maps to IsNew true; any other value maps to false.
                var isNew = retailer.UpdatedEngage == 1 ? true : false;
                business.SaveRetailers(new RetailersEntity()
                {
                    RetailerId = retailer.RetailerId,
                    Name = retailer.Name,
                    PictureUrl = retailer.PictureUrl,
                    ThumbnailUrl = retailer.ThumbnailUrl,
                    EngagementUrl = retailer.EngagementUrl,
                    ThumbnailUrlLocal = "",
                    PictureUrlLocal = "",
                    IsNew = isNew
                });
            }
        }
        /// <summary>
        /// Returns false and does nothing when GetPathOldDb yields null. Otherwise it copies both
        /// tables and returns true.
        /// </summary>
        public bool CheckDataTransfer()
        {
            var oldDbPath = DependencyService.Get<IFileHelper>().GetPathOldDb();
            if (oldDbPath != null)
            {
                ARSQLiteClientImpl sqlClient = new ARSQLiteClientImpl();
                sqlConnection = sqlClient.GetConnection(oldDbPath);
                // Reads go through the old-path connection, while writes go through this object's
                // connection to SolvoRix.db3.
                QRCodeBusiness business = new QRCodeBusiness();

                // Any platform other than iOS takes the Android table layout.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    TransferDataForIOS(business);
                }
                else
                {
                    IEnumerator<AndroidReceiptsEntity> receipts = sqlConnection.Table<AndroidReceiptsEntity>().GetEnumerator();
                    IEnumerator<AndroidRetailerEntity> retailers = sqlConnection.Table<AndroidRetailerEntity>().GetEnumerator();
                    IEnumerator<AndroidTagEntity> tagEntities = sqlConnection.Table<AndroidTagEntity>().GetEnumerator();
                    // Keyed by the ReceiptId string, whereas the iOS path keys by ZPK.
                    Dictionary<string, Dictionary<string, bool>> newDict = new Dictionary<string, Dictionary<string, bool>>();

                    while (tagEntities.MoveNext())
                    {
                        AndroidTagEntity item = tagEntities.Current;
                        if (newDict.ContainsKey(item.ReceiptId))
                        {
                            var temp = newDict[item.ReceiptId];
                            // TagId "2" means Personal; any other id, including null, means
                            // Business.
                            if (("2").Equals(item.TagId))
                            {
                                temp["Personal"] = true;
                            }
                            else
                            {
                                temp["Business"] = true;
                            }
                            //Ket hop Tag
                            newDict[item.ReceiptId] = temp;
                        }
                        else
                        {
                            var temp = new Dictionary<string, bool>();
                            if (("2").Equals(item.TagId))
                            {
                                temp.Add("Business", false);
                                temp.Add("Personal", true);
                            }
                            else
                            {
                                temp.Add("Business", true);
                                temp.Add("Personal", false);
                            }
                            newDict.Add(item.ReceiptId, temp);
                        }

                    }
                    AndroidReceiptsEntity receipt = null;
                    string tag = "";
                    string[] items;
                    string deviceId = "";
                    string SolvoRixUrl = "devices/";
                    while (receipts.MoveNext())
                    {
                        receipt = receipts.Current;
                        if (newDict.ContainsKey(receipt.ReceiptId))
                        {
                            tag = ConvertTag(newDict[receipt.ReceiptId]);
                        }
                        else
                        {
                            tag = "";
                        }
                        // A missing DeviceId is recovered from the Url segment after devices/.
                        // Example: .../devices/abc/receipts/9 gives abc/receipts/9, which splits
                        // into abc, receipts and 9, yielding abc. A Url ending in devices/abc has
                        // no later slash, so deviceId stays empty.
                        if ((receipt.DeviceId == null || receipt.DeviceId == "") && receipt.Url != null)
                        {
                            deviceId = "";
                            // The pattern has no regex metacharacters, so this acts as a plain
                            // text split.
                            items = Regex.Split(receipt.Url, SolvoRixUrl);
                            if (items.Length > 1)
                            {
                                items = Regex.Split(items[1], "/");
                                if (items.Length > 1)
                                {
                                    deviceId = items[0];
                                }
                            }

                        }
                        else
                        {
                            // Copied as-is; this branch also covers a missing DeviceId when Url is
                            // null.
                            deviceId = receipt.DeviceId;
                        }
                        // Upload is copied unchanged here, whereas the iOS path reformats it.
                        business.SaveReceiptsData(new ReceiptsEntity()
                        {
                            RetailerId = receipt.RetailerId,
                            DeviceId = deviceId,
                            ReceiptId = receipt.ReceiptId,
                            Url = receipt.Url,
                            BackUrl = receipt.BackUrl,
                            Uploaded = receipt.Upload,
                            UrlLocal = "",
                            BackUrlLocal = "",
                            Tag = tag
                        });
                    }
                    AndroidRetailerEntity retailer = null;
                    while (retailers.MoveNext())
                    {
                        retailer = retailers.Current;
                        // Android retailers always start with IsNew false.
                        business.SaveRetailers(new RetailersEntity()
                        {
                            RetailerId = retailer.RetailerId,
                            Name = retailer.Name,
                            PictureUrl = retailer.PictureUrl,
                            ThumbnailUrl = retailer.ThumbnailUrl,
                            EngagementUrl = retailer.EngagementUrl,
                            ThumbnailUrlLocal = "",
                            PictureUrlLocal = "",
                            IsNew = false
                        });
                    }
                }
                // Closes only the old-database connection; the QRCodeBusiness connection stays
                // open.
                sqlConnection.Close();
                return true;

            }
            return false;
        }
    }
}
