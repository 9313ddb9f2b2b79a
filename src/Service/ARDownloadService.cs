/*
 * Scanned codes and beacon names become kept rows in a fixed order: the decoder row, the receipt
 * row, then the retailer row. After each row is written, a background fetch of its images is
 * queued; that task later re-reads the row and writes the local file paths into it. Every store
 * access goes through a fresh QRCodeBusiness, and every server call first gets a session from
 * UserLogin. Both scan paths report failure through Fail with the text to show, and success
 * through SaveData's messages; feedback, deletion and the engagement check reuse the same store
 * and file helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Plugin.Connectivity;
using SolvoRix.Business;
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.Service
{
    /// <summary>
    /// The app-wide message handlers: getting a receipt for a scanned QR code or a beacon, keeping
    /// it with its retailer, fetching their images, sending survey answers, deleting receipts and
    /// checking the retailers' engagement links. Server work runs off the main thread; messages
    /// that change the screen are sent on it.
    /// </summary>
    public static class ARDownloadService
    {
        /// <summary>
        /// First segment of each item's image folder; AddDownloadImage appends the image type and
        /// the id.
        /// </summary>
        const string IMAGE_FOLDER = "Images";
        /// <summary>
        /// Stored receipt times use this pattern with the invariant culture, the same text shape as
        /// the old Android table's Upload.
        /// </summary>
        const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Scans, beacons and the message check go to the thread pool through Task.Run; feedback
        /// and deletion run on the sending thread, because MessagingCenter calls handlers during
        /// Send.
        /// </summary>
        public static void RegisterDownloadImageService(App app)
        {
            MessagingCenter.Subscribe<string>(app, Constant.ARMessagingCenter.SCANQRCODE, (code) => Task.Run(() => ScanQRCode(code)));
            MessagingCenter.Subscribe<string>(app, Constant.ARMessagingCenter.VERYFYBEACON, (beaconName) => Task.Run(() => VerifyBeacon(beaconName)));
            MessagingCenter.Subscribe<string>(app, Constant.ARMessagingCenter.FEEDBACK, (answerAndReceiptId) => Feedback(answerAndReceiptId));
            MessagingCenter.Subscribe<string>(app, Constant.ARMessagingCenter.DELETERECEIPT, (receiptId) => DeleteReceipt(receiptId));
            MessagingCenter.Subscribe<string>(app, Constant.ARMessagingCenter.CHECKMESSAGE, (obj) => Task.Run(() => CheckMessage()));
        }

        /// <summary>
        /// Code → decoder → login → receipt → retailer → SaveData; any failure ends in ScanQRCodeFail.
        /// </summary>
        static async Task ScanQRCode(string code)
        {
            try
            {
                var qrBusiness = new QRCodeBusiness();
                var decoder = await qrBusiness.GetQRCodedDecoder(code);
                // A null decoder or one without a receipt id fails. MESS_AR0008 is shown when the
                // device is connected and login returns a user; otherwise MESS_AR0007.
                if (decoder == null || string.IsNullOrEmpty(decoder.ReceiptId))
                {
                    // No answer at all (not even a login) means the server is unreachable, not the code invalid.
                    Fail(CrossConnectivity.Current.IsConnected && await new AuthenticationBusiness().UserLogin() != null ? Constant.Message.MESS_AR0008 : Constant.Message.MESS_AR0007);
                    return;
                }
                // Checked locally before logging in, so an already kept receipt fails as a
                // duplicate without further server calls.
                if (qrBusiness.GetReceiptsData(decoder.ReceiptId) != null)
                {
                    Fail(ARResources.MESS_AR0008_Duplicate);
                    return;
                }
                var user = await new AuthenticationBusiness().UserLogin();
                if (user == null)
                {
                    Fail(Constant.Message.MESS_AR0007);
                    return;
                }
                var receipts = await qrBusiness.GetReceipts(user.Session, decoder.RetailerId, decoder.DeviceId, decoder.ReceiptId);
                // Retailers are asked for only when the receipt came back; either one missing
                // gives MESS_AR0010.
                var retailers = receipts == null ? null : await qrBusiness.GetRetailers(user.Session, decoder.RetailerId);
                if (receipts == null || retailers == null)
                {
                    Fail(Constant.Message.MESS_AR0010);
                    return;
                }
                SaveData(decoder, receipts, retailers, code);
            }
            catch (Exception)
            {
                // Any exception, whether from the server calls or from SaveData, ends as
                // MESS_AR0007.
                Fail(Constant.Message.MESS_AR0007);
            }
        }

        /// <summary>
        /// Beacon name → login → the beacon's receipt → retailer → SaveData; any failure ends in
        /// ScanQRCodeFail.
        /// </summary>
        static async Task VerifyBeacon(string beaconName)
        {
            try
            {
                // The beacon's receipt can only be found through the server, so login comes first
                // here, and the duplicate check waits until the receipt id is known.
                var user = await new AuthenticationBusiness().UserLogin();
                if (user == null)
                {
                    Fail(Constant.Message.MESS_AR0007);
                    return;
                }
                var qrBusiness = new QRCodeBusiness();
                var receipts = await qrBusiness.GetDevicesReceipts(user.Session, beaconName);
                if (receipts == null || string.IsNullOrEmpty(receipts.ReceiptId))
                {
                    Fail(Constant.Message.MESS_AR0010);
                    return;
                }
                if (qrBusiness.GetReceiptsData(receipts.ReceiptId) != null)
                {
                    Fail(ARResources.MESS_AR0008_Duplicate);
                    return;
                }
                var retailers = await qrBusiness.GetRetailers(user.Session, receipts.RetailerId);
                if (retailers == null)
                {
                    Fail(Constant.Message.MESS_AR0010);
                    return;
                }
                // The decoder row takes the receipt's own ids, and the beacon name is kept as its
                // Code.
                SaveData(new QRCodedDecoder(receipts.RetailerId, receipts.DeviceId, receipts.ReceiptId), receipts, retailers, beaconName);
            }
            catch (Exception)
            {
                Fail(Constant.Message.MESS_AR0007);
            }
        }

        static void Fail(string message)
        {
            // The failure text travels as the message's sender, and listeners get it on the main
            // thread.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string>(message, Constant.ARMessagingCenter.SCANQRCODEFAIL));
        }

        /// <summary>
        /// Keeps the decoder row (with the scanned code), the receipt (no tags) and its retailer (new,
        /// or updated), queues their images, then sends ScanQRCodeSuccess with the new list item and
        /// reloadreceiptlist.
        /// </summary>
        public static void SaveData(QRCodedDecoder qrCodedDecoder, Receipts receipts, Retailers retailers, string code)
        {
            var qrBusiness = new QRCodeBusiness();
            qrBusiness.SaveQRCodeDecoder(new QRCodedDecoderEntity
            {
                RetailerId = qrCodedDecoder.RetailerId,
                DeviceId = qrCodedDecoder.DeviceId,
                ReceiptId = qrCodedDecoder.ReceiptId,
                Code = code
            });

            // Parsed once: the same instant becomes the stored text and the list item's LastDate.
            DateTime uploaded = ParseUploaded(receipts.Uploaded);
            var receiptEntity = new ReceiptsEntity
            {
                RetailerId = qrCodedDecoder.RetailerId,
                DeviceId = qrCodedDecoder.DeviceId,
                ReceiptId = qrCodedDecoder.ReceiptId,
                Url = receipts.Url,
                BackUrl = receipts.BackUrl,
                Uploaded = uploaded.ToString(DATE_FORMAT, CultureInfo.InvariantCulture),
                Tag = Constant.JsonString.JSON_TAG_DEFAULT,
                UrlLocal = "",
                BackUrlLocal = ""
            };
            // The row must exist before its fetch is queued: AddDownloadImage treats a missing
            // receipt row as deleted and removes the fetched files.
            qrBusiness.SaveReceiptsData(receiptEntity);
            QueueDownload(new DownloadItem
            {
                Id = receiptEntity.ReceiptId,
                Url1 = receiptEntity.Url,
                Url2 = receiptEntity.BackUrl,
                ImageType = Constant.ImageType.Receipts,
                Start = DateTime.Now
            });

            // A known retailer is updated from the server's data instead of being saved again;
            // KeepRetailer also queues its images while a local copy is missing.
            var retailerEntity = qrBusiness.GetRetailersData(retailers.RetailerId);
            if (retailerEntity == null)
            {
                retailerEntity = new RetailersEntity
                {
                    RetailerId = retailers.RetailerId,
                    Name = retailers.Name,
                    PictureUrl = retailers.PictureUrl,
                    ThumbnailUrl = retailers.ThumbnailUrl,
                    EngagementUrl = retailers.EngagementUrl,
                    ThumbnailUrlLocal = "",
                    PictureUrlLocal = "",
                    IsNew = !string.IsNullOrEmpty(retailers.EngagementUrl)
                };
                qrBusiness.SaveRetailers(retailerEntity);
                // Both local paths are still "" here, so a fetch of both images is always queued.
                QueueRetailerImages(retailerEntity);
            }
            else
            {
                KeepRetailer(qrBusiness, retailerEntity, retailers);
            }

            // Built from the in-memory rows; with no local files yet, ImageOf falls back to the
            // retailer's URLs or the placeholder.
            var item = new ReceiptsListPageItem(qrCodedDecoder, receiptEntity, uploaded, retailerEntity, receiptEntity.Tag)
            {
                Code = code
            };
            // One main-thread callback sends the three messages in this order: the new item, the
            // list reload, then the unread-message update.
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(item, Constant.ARMessagingCenter.SCANQRCODESUCCESS);
                MessagingCenter.Send<string>("", Constant.ARMessagingCenter.RELOADRECEIPLIST);
                MessagingCenter.Send<string>("", Constant.ARMessagingCenter.UNREADEMESSAGE);
            });
        }

        /// <summary>
        /// The server's upload time as a UTC date (kept as "yyyy-MM-dd HH:mm:ss"); now when it has none.
        /// </summary>
        static DateTime ParseUploaded(string uploaded)
        {
            // AssumeUniversal reads a time without an offset as UTC, and AdjustToUniversal
            // converts one with an offset: 12:00 at +02:00 comes back as 10:00 UTC. Null or
            // unparsable text gives the current UTC time.
            if (DateTime.TryParse(uploaded, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date))
            {
                return date;
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Writes the server's retailer data into the kept row. A new or changed engagement link
        /// marks it new; changed images are fetched again. Returns whether anything changed.
        /// </summary>
        static bool KeepRetailer(QRCodeBusiness qrBusiness, RetailersEntity retailerEntity, Retailers retailers)
        {
            // Gathers every difference so the row is written at most once.
            bool changed = false;
            if (!Same(retailerEntity.Name, retailers.Name))
            {
                retailerEntity.Name = retailers.Name;
                changed = true;
            }
            if (!Same(retailerEntity.EngagementUrl, retailers.EngagementUrl))
            {
                retailerEntity.EngagementUrl = retailers.EngagementUrl;
                // A changed link marks the retailer new only when the new link is non-empty;
                // clearing the link clears the mark.
                retailerEntity.IsNew = !string.IsNullOrEmpty(retailers.EngagementUrl);
                changed = true;
            }
            // Either URL changing resets both local paths, because one download item always
            // fetches both images.
            if (!Same(retailerEntity.ThumbnailUrl, retailers.ThumbnailUrl) || !Same(retailerEntity.PictureUrl, retailers.PictureUrl))
            {
                retailerEntity.ThumbnailUrl = retailers.ThumbnailUrl;
                retailerEntity.PictureUrl = retailers.PictureUrl;
                retailerEntity.ThumbnailUrlLocal = "";
                retailerEntity.PictureUrlLocal = "";
                changed = true;
            }
            if (changed)
            {
                qrBusiness.UpdateRetailers(retailerEntity);
            }
            // Called even when nothing changed, so images whose earlier fetch left an empty path
            // are tried again.
            QueueRetailerImages(retailerEntity);
            return changed;
        }

        static bool Same(string a, string b)
        {
            // Null and "" compare equal: Same(null, "") is true, so an absent value on one side is
            // not a change.
            return (a ?? "") == (b ?? "");
        }

        /// <summary>
        /// Fetches the retailer's images when they are not kept yet.
        /// </summary>
        static void QueueRetailerImages(RetailersEntity retailerEntity)
        {
            if (string.IsNullOrEmpty(retailerEntity.ThumbnailUrlLocal) || string.IsNullOrEmpty(retailerEntity.PictureUrlLocal))
            {
                QueueDownload(new DownloadItem
                {
                    Id = retailerEntity.RetailerId,
                    Url1 = retailerEntity.ThumbnailUrl,
                    Url2 = retailerEntity.PictureUrl,
                    ImageType = Constant.ImageType.Retailers,
                    Start = DateTime.Now
                });
            }
        }

        static void QueueDownload(DownloadItem item)
        {
            // The caller never waits for this task, and an exception in the fetch stays inside it.
            Task.Run(() => AddDownloadImage(item));
        }

        /// <summary>
        /// Fetches Url1 and Url2 into the kept images folder and writes the local paths back:
        /// receipt UrlLocal/BackUrlLocal, retailer ThumbnailUrlLocal/PictureUrlLocal. A failed
        /// fetch leaves "".
        /// </summary>
        public static async Task AddDownloadImage(DownloadItem item)
        {
            var httpService = new ARHttpService<BaseModel>();
            // For example, a retailer with id 42 uses Images/Retailers/42, built from the folder
            // name, the enum name and the id.
            string folder = Path.Combine(IMAGE_FOLDER, item.ImageType.ToString(), item.Id);
            // The two fetches run one after the other; an empty URL makes no request and gives "".
            string local1 = string.IsNullOrEmpty(item.Url1) ? "" : await httpService.DownloadFileFromUrl(item.Url1, folder);
            string local2 = string.IsNullOrEmpty(item.Url2) ? "" : await httpService.DownloadFileFromUrl(item.Url2, folder);

            var qrBusiness = new QRCodeBusiness();
            // The row is read again after the downloads, since it may have changed or been deleted
            // meanwhile; only its local paths are overwritten.
            if (item.ImageType == Constant.ImageType.Receipts)
            {
                var receipt = qrBusiness.GetReceiptsData(item.Id);
                if (receipt == null)
                {
                    // Deleted meanwhile: its images go too.
                    DeleteFiles(local1, local2);
                    return;
                }
                receipt.UrlLocal = local1;
                receipt.BackUrlLocal = local2;
                qrBusiness.UpdateReceipts(receipt);
            }
            else
            {
                var retailer = qrBusiness.GetRetailersData(item.Id);
                if (retailer == null)
                {
                    return;
                }
                retailer.ThumbnailUrlLocal = local1;
                retailer.PictureUrlLocal = local2;
                qrBusiness.UpdateRetailers(retailer);
            }
        }

        static void DeleteFiles(params string[] paths)
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            foreach (var path in paths)
            {
                // Skips empty paths and absent files, so a fetch that left "" deletes nothing.
                if (!string.IsNullOrEmpty(path) && fileHelper.IsFileExist(path))
                {
                    fileHelper.DeleteFile(path);
                }
            }
        }

        /// <summary>
        /// SurveyPage sends the answer digit followed by the receipt id: the answer is kept, then
        /// sent to the server.
        /// </summary>
        static void Feedback(string answerAndReceiptId)
        {
            if (string.IsNullOrEmpty(answerAndReceiptId))
            {
                return;
            }
            // The first character is the answer and the rest the receipt id: "3R17" gives answer
            // "3" and id "R17". int.Parse throws when that character is not a digit.
            string answer = answerAndReceiptId.Substring(0, 1);
            string receiptId = answerAndReceiptId.Substring(1);

            var authBusiness = new AuthenticationBusiness();
            // Stored before the receipt is looked up, so the answer is kept even when no receipt
            // row matches; only the server send needs one.
            authBusiness.SaveFeedbackData(new FeedbackEntity { Id = receiptId, Answer = int.Parse(answer) });
            var receipt = new QRCodeBusiness().GetReceiptsData(receiptId);
            if (receipt == null)
            {
                return;
            }
            // GetFeedback runs on a pool thread with the kept receipt's DeviceId and Uploaded
            // text; without a session nothing is sent.
            Task.Run(async () =>
            {
                var user = await authBusiness.UserLogin();
                if (user != null)
                {
                    await authBusiness.GetFeedback(user.Session, receipt.DeviceId, receipt.Uploaded, answer);
                }
            });
        }

        /// <summary>
        /// The receipt's local images, its receipt row and its decoder row go.
        /// </summary>
        static void DeleteReceipt(string receiptId)
        {
            var qrBusiness = new QRCodeBusiness();
            // Read before deleting, since the image paths come from this row.
            var receipt = qrBusiness.GetReceiptsData(receiptId);
            if (receipt != null)
            {
                DeleteFiles(receipt.UrlLocal, receipt.BackUrlLocal);
            }
            // Both deletes run even when no receipt row was found, so a decoder row left on its
            // own is removed too.
            qrBusiness.DeleteReceipt(receiptId);
            qrBusiness.DeleteQRCodedDecoder(receiptId);
        }

        /// <summary>
        /// Asks the server for each kept retailer. When something changed, "refeshkmessage" goes
        /// with a non-empty sender (the list reloads); then always with "" (the refresh ends), and
        /// "MessageUnread".
        /// </summary>
        static async Task CheckMessage()
        {
            // Set inside the try and read by the callback in the finally block, so the end
            // messages go out even when login or a fetch throws.
            bool changed = false;
            try
            {
                var user = await new AuthenticationBusiness().UserLogin();
                if (user != null)
                {
                    var qrBusiness = new QRCodeBusiness();
                    var kept = new List<RetailersEntity>();
                    var retailers = qrBusiness.GetAllRetailersData();
                    // The enumerator is drained into a list first, so KeepRetailer's updates and
                    // the awaits between requests don't happen while it is still being read.
                    while (retailers.MoveNext())
                    {
                        kept.Add(retailers.Current);
                    }
                    foreach (var retailer in kept)
                    {
                        // One request per retailer, in turn; a null answer leaves that row and its
                        // images untouched.
                        var fresh = await qrBusiness.GetRetailers(user.Session, retailer.RetailerId);
                        if (fresh != null && KeepRetailer(qrBusiness, retailer, fresh))
                        {
                            changed = true;
                        }
                    }
                }
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (changed)
                    {
                        // Its sender is the CHECKMESSAGE constant rather than "", which is how
                        // receivers tell this reload from the end message below.
                        MessagingCenter.Send<string>(Constant.ARMessagingCenter.CHECKMESSAGE, Constant.ARMessagingCenter.REFESHMESSAGE);
                    }
                    MessagingCenter.Send<string>("", Constant.ARMessagingCenter.REFESHMESSAGE);
                    MessagingCenter.Send<string>("", Constant.ARMessagingCenter.UNREADEMESSAGE);
                });
            }
        }
    }
}
