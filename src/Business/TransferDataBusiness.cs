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
        SQLiteConnection sqlConnection;

		string ConvertTag(Dictionary<string, bool> listTag)
        {
   
            string tags = "{\"tags\":[";
            foreach (var item in listTag)
            {
                tags += "{\"key\":\"" + item.Key + "\",";
                tags += "\"value\":" + item.Value.ToString().ToLower() + "}";
                if (item.Key.Equals("Business"))
                {
                    tags += ",";
                }
            }

            tags += "]}";
            return tags;
        }
        void TransferDataForIOS(QRCodeBusiness business)
        {
            IEnumerator<IOSReceiptsEntity> receipts = sqlConnection.Table<IOSReceiptsEntity>().GetEnumerator();
            IEnumerator<IOSRetailerEntity> retailers = sqlConnection.Table<IOSRetailerEntity>().GetEnumerator();
            IEnumerator<IOSTagEntity> tagEntities = sqlConnection.Table<IOSTagEntity>().GetEnumerator();
            Dictionary<int, Dictionary<string, bool>> newDict = new Dictionary<int, Dictionary<string, bool>>();

            while (tagEntities.MoveNext())
            {
                IOSTagEntity item = tagEntities.Current;
                if (newDict.ContainsKey(item.ReceiptId))
                {
                    var temp = (Dictionary<string, bool>)newDict[item.ReceiptId];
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
            IOSReceiptsEntity item3 = null;
            DateTime date;
            string tag = "";
            while (receipts.MoveNext())
            {
                item3 = receipts.Current;
                if (newDict.ContainsKey(item3.ZPK))
                {
                    tag = ConvertTag(newDict[item3.ZPK]);
                }
                else
                {
                    tag = "";
                }
                date = DependencyService.Get<IFileHelper>().StringToDateTime(item3.Upload);

                business.SaveReceiptsData(new ReceiptsEntity()
                {
                    RetailerId = item3.RetailerId,
                    DeviceId = item3.DeviceId,
                    ReceiptId = item3.ReceiptId,
                    Url = item3.Url,
                    BackUrl = item3.BackUrl,
                    Uploaded = date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    UrlLocal = "",
                    BackUrlLocal = "",
                    Tag = tag
                });
            }
            IOSRetailerEntity item4 = null;
            while (retailers.MoveNext())
            {
                item4 = retailers.Current;
                var isNew = item4.UpdatedEngage == 1 ? true : false;
                business.SaveRetailers(new RetailersEntity()
                {
                    RetailerId = item4.RetailerId,
                    Name = item4.Name,
                    PictureUrl = item4.PictureUrl,
                    ThumbnailUrl = item4.ThumbnailUrl,
                    EngagementUrl = item4.EngagementUrl,
                    ThumbnailUrlLocal = "",
                    PictureUrlLocal = "",
                    IsNew = isNew
                });
            }
        }
        public bool CheckDataTransfer()
        {
            var oldDbPath = DependencyService.Get<IFileHelper>().GetPathOldDb();
            if (oldDbPath != null)
            {
                ARSQLiteClientImpl sqlClient = new ARSQLiteClientImpl();
                sqlConnection = sqlClient.GetConnection(oldDbPath);
                QRCodeBusiness business = new QRCodeBusiness();

                if (Device.RuntimePlatform == Device.iOS)
                {
                    TransferDataForIOS(business);
                }
                else
                {
                    IEnumerator<AndroidReceiptsEntity> receipts = sqlConnection.Table<AndroidReceiptsEntity>().GetEnumerator();
                    IEnumerator<AndroidRetailerEntity> retailers = sqlConnection.Table<AndroidRetailerEntity>().GetEnumerator();
                    IEnumerator<AndroidTagEntity> tagEntities = sqlConnection.Table<AndroidTagEntity>().GetEnumerator();
                    Dictionary<string, Dictionary<string, bool>> newDict = new Dictionary<string, Dictionary<string, bool>>();

                    while (tagEntities.MoveNext())
                    {
                        AndroidTagEntity item = tagEntities.Current;
                        if (newDict.ContainsKey(item.ReceiptId))
                        {
                            var temp = (Dictionary<string, bool>)newDict[item.ReceiptId];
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
                    AndroidReceiptsEntity item3 = null;
                    string tag = "";
                    string[] items;
                    string deviceId = "";
                    string SolvoRixUrl = "devices/";
                    while (receipts.MoveNext())
                    {
                        item3 = receipts.Current;
                        if (newDict.ContainsKey(item3.ReceiptId))
                        {
                            tag = ConvertTag(newDict[item3.ReceiptId]);
                        }
                        else
                        {
                            tag = "";
                        }
                        if ((item3.DeviceId == null || item3.DeviceId == "") && item3.Url != null)
                        {
                            deviceId = "";
                            items = Regex.Split(item3.Url, SolvoRixUrl);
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
                            deviceId = item3.DeviceId;
                        }
                        business.SaveReceiptsData(new ReceiptsEntity()
                        {
                            RetailerId = item3.RetailerId,
                            DeviceId = deviceId,
                            ReceiptId = item3.ReceiptId,
                            Url = item3.Url,
                            BackUrl = item3.BackUrl,
                            Uploaded = item3.Upload,
                            UrlLocal = "",
                            BackUrlLocal = "",
                            Tag = tag
                        });
                    }
                    AndroidRetailerEntity item4 = null;
                    while (retailers.MoveNext())
                    {
                        item4 = retailers.Current;
                        business.SaveRetailers(new RetailersEntity()
                        {
                            RetailerId = item4.RetailerId,
                            Name = item4.Name,
                            PictureUrl = item4.PictureUrl,
                            ThumbnailUrl = item4.ThumbnailUrl,
                            EngagementUrl = item4.EngagementUrl,
                            ThumbnailUrlLocal = "",
                            PictureUrlLocal = "",
                            IsNew = false
                        });
                    }
                }
                sqlConnection.Close();
                return true;

            }
            return false;
        }
    }
}
