/*
 * Checks the receipt jobs end to end. Each test builds a RunningApp with a fresh data folder and a
 * server on a copy of its data, drives the phone with text commands, then asserts on the screen
 * text, the SolvoRix.db3 tables and the image files on disk. Receipts arrive in one of three ways:
 * by scanning a code through RunningApp.Keep, by Seed writing rows straight into the app's
 * database, or by OldDatabase writing an older app's database. Seed and OldDatabase are passed as
 * the before action, so they run after RunningApp has pointed XDG_DATA_HOME at the new home and
 * before the app starts. Rows, TagsOf and Filter turn the screen and the tag JSON into plain
 * strings to compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Phone;
using SolvoRix.Entities;
using SolvoRix.Linux;
using SQLite;
using Xunit;

namespace SolvoRix.Tests
{
    /// <summary>Jobs 2 to 8 of the README (the kept receipts), and the rules they rest on.</summary>
    public class ReceiptJobTests
    {
        [Fact]
        public void Job02_ListShowsKeptReceiptsNewestFirstWithRetailerDateAndTags()
        {
            using (var app = new RunningApp())
            {
                Assert.Contains("label: NO SAVED RECEIPTS", app.Screen);
                app.Keep("SRX-GG-000101");
                app.Keep("SRX-CC-000301");
                Assert.DoesNotContain("NO SAVED RECEIPTS", app.Screen);
                // Keeping order does not decide the list order: the Jun 18 receipt was kept second
                // yet shows first, because rows go newest first by date.
                Assert.Equal(new[] { "Corner Cafe | Jun 18, 2025 08:45", "Green Grocer | Mar 03, 2025 10:15" }, Rows(app.Screen));

                // A tag kept meanwhile shows after pull to refresh.
                using (var db = app.Db())
                {
                    // The row is keyed by GG-000101, the receipt id the code resolves to, not by
                    // the scanned text SRX-GG-000101. TagJson(true, false) selects only Business.
                    db.Execute("update receipts set Tag = ? where ReceiptId = ?", TagJson(true, false), "GG-000101");
                }
                // The list does not pick up a direct database change by itself, so a refresh is
                // needed, and WaitFor allows the reload to finish later.
                app.Do("refresh");
                app.WaitFor("Green Grocer | Mar 03, 2025 10:15 | Business");
            }
        }

        [Fact]
        public void Job03_FilterShowsOnlyMatchesAndTheFilterButtonRemovesIt()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                app.Keep("SRX-CC-000301");
                Filter(app, "Retailers", "Corner Cafe");
                Assert.Equal(new[] { "Corner Cafe | Jun 18, 2025 08:45" }, Rows(app.Screen));
                // With a filter on, tapping Filter removes it instead of opening FilterPage, which
                // brings both rows back.
                app.Do("tap Filter");
                Assert.Equal(2, Rows(app.Screen).Length);

                // No receipt is dated 2024-01-01, so the app raises a notice and does not apply
                // the filter, leaving both rows shown.
                Filter(app, "Date", "2024-01-01");
                app.WaitFor("[alert] Notice: No receipts found for given filter");
                Assert.Equal(2, Rows(app.Screen).Length);
            }
        }

        [Fact]
        public void Job04_DetailFetchesTheSampleImagesFromTheServerAndHandsThemToTheFlipView()
        {
            // With guideDone false, the first launch adds the sample receipt INITIAL, which
            // becomes the only row.
            using (var app = new RunningApp(guideDone: false))
            {
                FinishGuide(app);
                app.Do("select 0");
                app.WaitFor("web #imageWebViewer: html receipt-INITIAL-front.png receipt-INITIAL-back.png");

                // Images the server no longer has at the kept URLs are fetched again from the server.
                app.Do("back");
                using (var db = app.Db())
                {
                    // Uploaded 2099-01-01 sorts this row above INITIAL, so select 0 opens it. Its
                    // URLs name files the server does not hold, and UrlLocal and BackUrlLocal are
                    // empty, so nothing is on disk yet.
                    db.Insert(new ReceiptsEntity { ReceiptId = "GG-000101", RetailerId = "100200300401", DeviceId = "GG-TILL-01", Uploaded = "2099-01-01 00:00:00", Tag = "",
                        Url = app.Server.BaseUrl + "images/moved-front.png", BackUrl = app.Server.BaseUrl + "images/moved-back.png", UrlLocal = "", BackUrlLocal = "" });
                    // Without a retailer row, the list would have no name to show for this
                    // receipt.
                    db.Insert(new RetailersEntity { RetailerId = "100200300401", Name = "Green Grocer" });
                }
                app.Do("refresh");
                app.Do("select 0");
                // The viewer gets local files named after the receipt id, not after the
                // moved-front and moved-back URLs that were kept.
                app.WaitFor("web #imageWebViewer: html receipt-GG-000101-front.png receipt-GG-000101-back.png");
            }
        }

        [Fact]
        public void Job05_ShareHandsTheShownSideToTheShareSheet()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                OpenDetail(app);
                app.Do("tap Share");
                // The share sheet gets the side that is shown, the front first, along with a text
                // naming the retailer.
                app.WaitFor("[share] SolvoRix: Here is my receipt from Green Grocer. [receipt-GG-000101-front.png]");
                app.Do("flip");
                app.Do("tap Share");
                app.WaitFor("[share] SolvoRix: Here is my receipt from Green Grocer. [receipt-GG-000101-back.png]");
            }
        }

        [Fact]
        public void Job06_PrintGoesStraightToThePrinterOnAndroidAndAfterAPaperSizeOnIOS()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                OpenDetail(app);
                app.Do("tap Print");
                // On Android the print job goes out at once, on the default paper size.
                app.WaitFor("[printer] receipt-GG-000101-front.png (default): receipt-GG-000101-front.png");
            }
            using (var app = new RunningApp(iOS: true))
            {
                app.Keep("SRX-GG-000101");
                OpenDetail(app);
                app.Do("tap Print");
                // On iOS a paper-size page opens first, and no printer line may appear before a
                // size is picked.
                app.WaitFor("== PrintOptionPage == (modal)");
                // The log is read under its own lock, so the scan does not interleave with writers
                // that take the same lock.
                lock (PhonePlatform.Log)
                {
                    Assert.DoesNotContain(PhonePlatform.Log, line => line.StartsWith("[printer]"));
                }
                app.Do("select A5");
                app.WaitFor("[printer] receipt-GG-000101-front.png (A5): receipt-GG-000101-front.png");
                // Once printing is done, the app goes back to the receipt's detail page.
                app.WaitFor("== Green Grocer ==");
            }
        }

        [Fact]
        public void Job07_EditTagsFromTheListRowKeepsThemAndTheListShowsThem()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                app.Do("action 0 Edit");
                app.Do("tap Select Tags");
                app.Do("tap switchPersonal");
                app.Do("tap Done");
                // The edit page shows the chosen tag before OK saves it.
                app.WaitFor("label: Personal");
                app.Do("tap OK");
                app.WaitFor("Green Grocer | Mar 03, 2025 10:15 | Personal");
                using (var db = app.Db())
                {
                    // The saved tag JSON selects Personal alone, because Business was never
                    // switched on.
                    Assert.Equal("Personal", TagsOf(db.Find<ReceiptsEntity>("GG-000101").Tag));
                }
            }
        }

        [Fact]
        public void Job08_DeleteRemovesTheReceiptFromListDatabaseAndDisk()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                // Waiting here makes the file checks after the delete meaningful: if the images
                // had not arrived yet, File.Exists would be false whether or not the delete
                // removed them.
                var kept = WaitForImages(app, "GG-000101");
                app.Do("action 0 Delete");
                app.WaitFor("label: NO SAVED RECEIPTS");
                Assert.Empty(Rows(app.Screen));
                using (var db = app.Db())
                {
                    Assert.Null(db.Find<ReceiptsEntity>("GG-000101"));
                }
                // Both image files must be gone.
                Assert.False(File.Exists(kept.UrlLocal) || File.Exists(kept.BackUrlLocal));
            }
        }

        [Fact]
        public void FilterKeepsReceiptsMatchingEveryChosenFilterAndANoMatchClearsIt()
        {
            // Seed runs before the app starts, so the app opens on these three rows and never
            // shows an empty list.
            using (var app = new RunningApp(before: () => Seed(
                ("A", "R1", "Green Grocer", "2025-03-03 10:00:00", TagJson(true, false)),
                ("B", "R1", "Green Grocer", "2025-04-12 12:00:00", TagJson(false, true)),
                ("C", "R2", "Corner Cafe", "2025-04-12 09:00:00", TagJson(true, false)))))
            {
                // Each date reads as MMM dd, yyyy HH:mm. For example, "2025-04-12 12:00:00" shows
                // as "Apr 12, 2025 12:00", and seconds are dropped.
                string a = "Green Grocer | Mar 03, 2025 10:00 | Business", b = "Green Grocer | Apr 12, 2025 12:00 | Personal",
                    c = "Corner Cafe | Apr 12, 2025 09:00 | Business";
                // Newest first: B (Apr 12, 12:00), then C (Apr 12, 09:00), then A (Mar 03).
                Assert.Equal(new[] { b, c, a }, Rows(app.Screen));
                // Choices inside one section widen the match, so Business plus Personal shows all
                // three rows. Choices in different sections must all hold, so Date plus Business
                // shows only C, and the shown rows keep the newest-first order.
                var cases = new[]
                {
                    (new[] { "Date", "2025-04-12" }, new[] { b, c }),
                    (new[] { "Tags", "Business" }, new[] { c, a }),
                    (new[] { "Tags", "Business", "Tags", "Personal" }, new[] { b, c, a }),
                    (new[] { "Retailers", "Green Grocer" }, new[] { b, a }),
                    (new[] { "Date", "2025-04-12", "Tags", "Business" }, new[] { c }),
                    (new[] { "Retailers", "Green Grocer", "Tags", "Business" }, new[] { a }),
                };
                foreach (var (picks, shown) in cases)
                {
                    Filter(app, picks);
                    Assert.Equal(shown, Rows(app.Screen));
                    // Tapping Filter clears the active filter, so every case starts again from all
                    // three rows.
                    app.Do("tap Filter");
                    Assert.Equal(3, Rows(app.Screen).Length);
                }

                // No Corner Cafe receipt is tagged Personal, so the filter matches nothing and is
                // not kept.
                Filter(app, "Retailers", "Corner Cafe", "Tags", "Personal");
                app.WaitFor("No receipts found for given filter");
                Assert.Equal(3, Rows(app.Screen).Length);
                // Since no filter stayed on, the next tap on Filter opens FilterPage rather than
                // clearing anything.
                Assert.Contains("== FilterPage == (modal)", app.Do("tap Filter"));
            }
        }

        [Fact]
        public void FirstLaunchMovesTheOldAndroidDatabaseInsteadOfAddingTheSample()
        {
            // guideDone false takes the first-launch path. An older receipts.db in the data folder
            // is moved in, and the INITIAL sample is not added.
            using (var app = new RunningApp(guideDone: false, before: () => OldDatabase("receipts.db", db =>
            {
                // R1 has an empty DeviceId, so TILL-7 is taken from the devices segment of its
                // URL. R2 keeps its own TILL-8 even though its URL says TILL-9, and R3 keeps
                // TILL-1.
                db.Insert(new AndroidReceiptsEntity { ReceiptId = "R1", RetailerId = "900000000001", DeviceId = "", Url = "https://old.example/retailers/900000000001/devices/TILL-7/r1.png", Upload = "2019-05-06 07:08:09" });
                db.Insert(new AndroidReceiptsEntity { ReceiptId = "R2", RetailerId = "900000000001", DeviceId = "TILL-8", Url = "https://old.example/devices/TILL-9/r2.png", Upload = "2019-06-07 08:09:10" });
                db.Insert(new AndroidReceiptsEntity { ReceiptId = "R3", RetailerId = "900000000002", DeviceId = "TILL-1", Url = "https://old.example/r3.png", Upload = "2018-01-02 03:04:05" });
                db.Insert(new AndroidRetailerEntity { RetailerId = "900000000001", Name = "Old Bakery", EngagementUrl = "https://bakery.example" });
                db.Insert(new AndroidRetailerEntity { RetailerId = "900000000002", Name = "Old Books" });
                // Android TagId 1 becomes Business and TagId 2 becomes Personal, as the expected
                // rows show.
                db.Insert(new AndroidTagEntity { ReceiptId = "R1", TagId = "1" });
                db.Insert(new AndroidTagEntity { ReceiptId = "R1", TagId = "2" });
                db.Insert(new AndroidTagEntity { ReceiptId = "R2", TagId = "2" });
            })))
            {
                FinishGuide(app);
                // No INITIAL row appears. Old Books shows no tag part because R3 had no tag rows.
                Assert.Equal(new[] { "Old Bakery | Jun 07, 2019 08:09 | Personal", "Old Bakery | May 06, 2019 07:08 | Business | Personal", "Old Books | Jan 02, 2018 03:04" }, Rows(app.Screen));
                using (var db = app.Db())
                {
                    var receipts = db.Table<ReceiptsEntity>().OrderBy(r => r.ReceiptId).ToList();
                    Assert.Equal(new[] { "R1 TILL-7 Business,Personal", "R2 TILL-8 Personal", "R3 TILL-1 " }, receipts.Select(r => r.ReceiptId + " " + r.DeviceId + " " + TagsOf(r.Tag)));
                    // Old Books has no engagement URL, which leaves an empty field and hence the
                    // double space. Both retailers come over with IsNew false.
                    Assert.Equal(new[] { "900000000001 Old Bakery https://bakery.example False", "900000000002 Old Books  False" },
                        db.Table<RetailersEntity>().OrderBy(r => r.RetailerId).ToList().Select(r => r.RetailerId + " " + r.Name + " " + r.EngagementUrl + " " + r.IsNew));
                }
            }
        }

        [Fact]
        public void FirstLaunchMovesTheOldIOSDatabaseWithItsDatesInsteadOfAddingTheSample()
        {
            // A phone in Finnish, whose time separator is '.': the kept dates must stay invariant.
            Environment.SetEnvironmentVariable("LANG", "fi_FI.UTF-8");
            using (var app = new RunningApp(guideDone: false, iOS: true, before: () => OldDatabase("Receipts.sqlite", db =>
            {
                // Upload counts seconds from 2001-01-01 00:00 UTC. For 600000000: 6939 days reach
                // 2020-01-01, 5 more reach Jan 06, and the 38400 s left give 10:40:00. For
                // 700000000: 8035 days reach 2023-01-01, 66 more reach Mar 08, and 73600 s give
                // 20:26:40.
                db.Insert(new IOSReceiptsEntity { ZPK = 1, ReceiptId = "R1", RetailerId = "900000000001", DeviceId = "TILL-1", Url = "https://old.example/r1.png", Upload = 600000000 });
                db.Insert(new IOSReceiptsEntity { ZPK = 2, ReceiptId = "R2", RetailerId = "900000000002", DeviceId = "TILL-2", Url = "https://old.example/r2.png", Upload = 700000000 });
                db.Insert(new IOSRetailerEntity { ZPK = 1, RetailerId = "900000000001", Name = "Old Bakery", EngagementUrl = "https://bakery.example", UpdatedEngage = 1 });
                db.Insert(new IOSRetailerEntity { ZPK = 2, RetailerId = "900000000002", Name = "Old Books", UpdatedEngage = 0 });
                // An iOS tag row points at the receipt's ZPK, not at its ReceiptId. Tag 0 becomes
                // Business and Tag 1 becomes Personal, so R1 is Personal and R2 is
                // Business,Personal.
                db.Insert(new IOSTagEntity { ZPK = 1, ReceiptId = 1, Tag = 1 });
                db.Insert(new IOSTagEntity { ZPK = 2, ReceiptId = 2, Tag = 0 });
                db.Insert(new IOSTagEntity { ZPK = 3, ReceiptId = 2, Tag = 1 });
            })))
            {
                // The app has already started under the Finnish locale, so LANG is cleared here
                // and later tests do not inherit it.
                Environment.SetEnvironmentVariable("LANG", null);
                FinishGuide(app);
                Assert.Equal(2, Rows(app.Screen).Length);
                using (var db = app.Db())
                {
                    var receipts = db.Table<ReceiptsEntity>().OrderBy(r => r.ReceiptId).ToList();
                    // The times must read 10:40:00 with colons, not the Finnish 10.40.00.
                    Assert.Equal(new[] { "R1 TILL-1 2020-01-06 10:40:00 Personal", "R2 TILL-2 2023-03-08 20:26:40 Business,Personal" },
                        receipts.Select(r => r.ReceiptId + " " + r.DeviceId + " " + r.Uploaded + " " + TagsOf(r.Tag)));
                    // UpdatedEngage 1 comes over as IsNew true and 0 as false.
                    Assert.Equal(new[] { "Old Bakery True", "Old Books False" }, db.Table<RetailersEntity>().OrderBy(r => r.Name).ToList().Select(r => r.Name + " " + r.IsNew));
                }
            }
        }

        [Fact]
        public void DeleteRemovesOnlyThatReceiptsRowsAndImagesSoItsCodeCanBeKeptAgain()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                app.Keep("SRX-GG-000102");
                // Both receipts' images are awaited, so the checks below tell which files the
                // delete removed and which it kept.
                var gone = WaitForImages(app, "GG-000101");
                var kept = WaitForImages(app, "GG-000102");
                // Only GG-000101 is dated Mar 03, so the filtered list has one row, and action 0
                // deletes exactly that receipt.
                Filter(app, "Date", "2025-03-03");
                app.Do("action 0 Delete");
                // The filter lost its last match: it goes, and the list shows the rest.
                Assert.Equal(new[] { "Green Grocer | Apr 12, 2025 17:40" }, Rows(app.Screen));
                using (var db = app.Db())
                {
                    Assert.Null(db.Find<ReceiptsEntity>("GG-000101"));
                    Assert.Null(db.Find<QRCodedDecoderEntity>("GG-000101"));
                    Assert.NotNull(db.Find<ReceiptsEntity>("GG-000102"));
                    Assert.NotNull(db.Find<QRCodedDecoderEntity>("GG-000102"));
                    // The shared retailer row stays, because GG-000102 still belongs to that
                    // retailer.
                    Assert.NotNull(db.Find<RetailersEntity>("100200300401"));
                }
                Assert.False(File.Exists(gone.UrlLocal) || File.Exists(gone.BackUrlLocal));
                Assert.True(File.Exists(kept.UrlLocal) && File.Exists(kept.BackUrlLocal));

                // Keeping the deleted code again succeeds and brings the list back to two rows.
                app.Keep("SRX-GG-000101");
                Assert.Equal(2, Rows(app.Screen).Length);
            }
        }

        static void OpenDetail(RunningApp app)
        {
            app.Do("select 0");
            // Share and Print are tapped only after the viewer has received its html, that is,
            // once the detail page has loaded.
            app.WaitFor("web #imageWebViewer: html");
        }

        /// <summary>The receipt row once both its images are on disk.</summary>
        static ReceiptsEntity WaitForImages(RunningApp app, string receiptId)
        {
            // The images download after the keep, so this polls up to 100 times, 100 ms apart,
            // which is about 10 s. An empty local path never exists, so it keeps waiting until
            // both paths are filled in and present.
            for (int tries = 0; tries < 100; tries++)
            {
                using (var db = app.Db())
                {
                    var row = db.Find<ReceiptsEntity>(receiptId);
                    if (File.Exists(row.UrlLocal) && File.Exists(row.BackUrlLocal))
                    {
                        return row;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("the images of " + receiptId + " never arrived");
        }

        /// <summary>The old app's database, as it left it, in the data folder.</summary>
        static void OldDatabase(string file, Action<SQLiteConnection> fill)
        {
            // All six old tables, Android and iOS alike, go into the named file, and fill decides
            // which of them get rows.
            using (var db = new SQLiteConnection(Path.Combine(FileHelper.DataFolder, file)))
            {
                db.CreateTable<AndroidReceiptsEntity>();
                db.CreateTable<AndroidRetailerEntity>();
                db.CreateTable<AndroidTagEntity>();
                db.CreateTable<IOSReceiptsEntity>();
                db.CreateTable<IOSRetailerEntity>();
                db.CreateTable<IOSTagEntity>();
                fill(db);
            }
        }

        static void FinishGuide(RunningApp app)
        {
            // Five taps reach page 6/6 and the sixth leaves the guide, as JobTests shows.
            for (int i = 0; i < 6; i++)
            {
                app.Do("tap NextImage");
            }
            app.WaitFor("list #ReceiptsListView");
        }

        /// <summary>Keeps receipts (id, retailer id, retailer, uploaded, tag JSON) in the app's database before it starts.</summary>
        static void Seed(params (string Id, string RetailerId, string Retailer, string Uploaded, string Tag)[] receipts)
        {
            // The app has not run yet, so the tables are created here.
            using (var db = new SQLiteConnection(Path.Combine(FileHelper.DataFolder, "SolvoRix.db3")))
            {
                db.CreateTable<ReceiptsEntity>();
                db.CreateTable<RetailersEntity>();
                foreach (var r in receipts)
                {
                    db.Insert(new ReceiptsEntity { ReceiptId = r.Id, RetailerId = r.RetailerId, DeviceId = "D", Uploaded = r.Uploaded, Tag = r.Tag, Url = "", BackUrl = "", UrlLocal = "", BackUrlLocal = "" });
                    // Receipts can share a retailer, as A and B share R1. InsertOrReplace writes
                    // that retailer again instead of failing on its existing RetailerId, the key
                    // that Find uses.
                    db.InsertOrReplace(new RetailersEntity { RetailerId = r.RetailerId, Name = r.Retailer });
                }
            }
        }

        /// <summary>The tags a tag JSON selects, comma-separated.</summary>
        static string TagsOf(string json) => json == "" ? "" : string.Join(",", JsonDocument.Parse(json).RootElement.GetProperty("tags")
            .EnumerateArray().Where(t => t.GetProperty("value").GetBoolean()).Select(t => t.GetProperty("key").GetString()));

        /// <summary>The list rows without their thumbnail: "retailer | date | tags".</summary>
        static string[] Rows(string screen) => screen.Split('\n')
            .Where(line => Regex.IsMatch(line, @"^  \d+: .* \| "))
            .Select(line => line.Substring(line.IndexOf(" | ") + 3)).ToArray();

        /// <summary>Opens FilterPage from the list, picks (section, choice) pairs, then Done.</summary>
        static void Filter(RunningApp app, params string[] picks)
        {
            app.Do("tap Filter");
            for (int i = 0; i < picks.Length; i += 2)
            {
                // A section header is tapped only where that section first appears in picks. For {
                // "Tags", "Business", "Tags", "Personal" }, index 0 taps Tags, and at index 2
                // IndexOf still gives 0, so the open section is not tapped again.
                if (Array.IndexOf(picks, picks[i]) == i)
                {
                    app.Do("tap " + picks[i]);   // opens the section
                }
                // A Date pick is typed as a date, and any other pick is selected by its text.
                app.Do((picks[i] == "Date" ? "date " : "select ") + picks[i + 1]);
            }
            app.Do("tap Done");
        }

        /// <summary>
        /// The JSON always lists Business and then Personal, each with its own true or false, so an
        /// untagged receipt here still carries both keys set to false.
        /// </summary>
        static string TagJson(bool business, bool personal) =>
            "{\"tags\":[{\"key\":\"Business\",\"value\":" + (business ? "true" : "false")
            + "},{\"key\":\"Personal\",\"value\":" + (personal ? "true" : "false") + "}]}";
    }
}
