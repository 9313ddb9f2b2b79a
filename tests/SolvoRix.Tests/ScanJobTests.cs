using System.IO;
using System.Linq;
using Phone;
using Xunit;

namespace SolvoRix.Tests
{
    /// <summary>Jobs 9 to 15 of the README (scan, beacon, survey, messages, menu, initial screen,
    /// sleep and resume) and the rules they rest on, done through the phone stand-in.</summary>
    public class ScanJobTests
    {
        /// <summary>
        /// The expected texts are kept as constants so the tests and FailsAndScans compare against
        /// exactly the same strings; every alert shows on screen with the "[alert] Notice:" prefix.
        /// </summary>
        const string Saved = "Your receipt has been saved.";
        const string Duplicate = "[alert] Notice: This receipt has already been saved.";
        const string Unreachable = "[alert] Notice: Sorry, we can't reach the server.";
        const string InvalidCode = "[alert] Notice: Invalid QR Code.";
        const string InvalidReceipt = "[alert] Notice: Invalid Receipts";

        [Fact]
        public void Job09_ScanAQrCodeKeepsTheReceiptAndOpensTheSurvey_ErrorsAlertAndScanningGoesOn()
        {
            // The using block disposes the app at the end of the test, even when an assertion
            // fails.
            using (var app = new RunningApp())
            {
                OpenScanner(app);
                app.Do("qr SRX-GG-000101");
                app.WaitFor(Saved);
                Assert.Contains("label: Green Grocer\nlabel: Mar 03, 2025 10:15", app.Screen);
                // The saved receipt holds only the retailer id, and the assertion on the next line
                // shows that this id has its own retailer row.
                Assert.Equal("100200300401", app.Db().Table<ReceiptsEntity>().Single(r => r.ReceiptId == "GG-000101").RetailerId);
                Assert.Equal("Green Grocer", app.Db().Table<RetailersEntity>().Single().Name);
                app.Do("tap OK");
                // After OK, the receipt list shows the receipt as "name | date".
                app.WaitFor("Green Grocer | Mar 03, 2025 10:15");

                OpenScanner(app);
                // Scanning the same code a second time gives the duplicate alert and leaves the
                // camera scanning.
                FailsAndScans(app, "qr SRX-GG-000101", Duplicate);
                app.Do("network off");
                // This is a new code, but with the network off it cannot be checked, so it gives
                // the unreachable alert and is not saved.
                FailsAndScans(app, "qr SRX-GG-000102", Unreachable);
                app.Do("network on");
                // An unknown code is rejected even with the network on.
                FailsAndScans(app, "qr NO-SUCH-CODE", InvalidCode);
                app.Do("qr SRX-GG-000102");
                app.WaitFor("Apr 12, 2025 17:40");
                // A count of two proves that none of the three failed scans stored a receipt.
                Assert.Equal(2, app.Db().Table<ReceiptsEntity>().Count());
            }
        }

        [Fact]
        public void Job10_AStrongSmBeaconGetsItsReceiptAWeakOneDoesNot()
        {
            using (var app = new RunningApp())
            {
                OpenScanner(app);
                // A reading of -70 is weaker than -40, so the app ignores it: there is no beep and
                // the camera is still scanning.
                app.Do("beacon SM0001 -70");
                Assert.DoesNotContain("[beep]", PhonePlatform.Log);
                Assert.Contains("camera: scanning", app.Screen);
                app.Do("beacon SM0001 -40");
                app.WaitFor(Saved);
                Assert.Contains("label: City Books\nlabel: Jun 01, 2025 15:30", app.Screen);
                // A receipt saved from a beacon keeps the device id from the server data.
                Assert.Equal("CB-TILL-02", app.Db().Table<ReceiptsEntity>().Single().DeviceId);
            }
        }

        [Fact]
        public void Job11_TheSurveySendsAndKeepsTheAnswerKeepsTheTagsAndTheListReloads()
        {
            using (var app = new RunningApp())
            {
                OpenScanner(app);
                app.Do("qr SRX-CB-000201");
                app.WaitFor(Saved);
                app.Do("tap img3");
                // Tapping the third image picks answer 3, and the image switches to its on state.
                Assert.Contains("image #img3: sv_3_on", app.Screen);
                app.Do("tap Select Tags");
                app.Do("tap switchPersonal");
                app.Do("tap Done");
                Assert.Contains("label: Personal", app.Screen);
                app.Do("tap OK");
                // After OK, the list row gains the chosen tag as a third column.
                app.WaitFor("City Books | May 20, 2025 12:05 | Personal");
                var kept = app.Db().Table<FeedbackEntity>().Single();
                Assert.Equal(("CB-000201", 3), (kept.Id, kept.Answer));
                // Sending to the server is asynchronous, so the test waits for the server to
                // record the feedback before it reads the record; the answer arrives as the string
                // "3".
                Assert.True(app.Phone.WaitFor(_ => app.Server.Feedback.Count > 0));
                Assert.Equal(("CB-TILL-01", "3"), (app.Server.Feedback[0].DeviceId, app.Server.Feedback[0].Answer));
            }
        }

        [Fact]
        public void Job12_MessagesListLinksByNameOpenAndMarkThemReadAndRefreshMarksChangedOnesNew()
        {
            using (var app = new RunningApp())
            {
                // Keep stores a receipt directly, without the scanner; both retailers then count
                // as unread in the tab title.
                app.Keep("SRX-GG-000101");
                app.Keep("SRX-CB-000201");
                Assert.Contains("tabs: [Receipts] | Messages (2)", app.Screen);
                app.Do("tab Messages");
                // The red bell marks an unread retailer.
                Assert.Contains("list #MessageListView:\n  0: 100200300402-thumbnail.png | ic_bell_red.png | City Books\n"
                    + "  1: 100200300401-thumbnail.png | ic_bell_red.png | Green Grocer", app.Screen);
                Assert.Contains("[Messages (2)]", app.Screen);

                // Selecting a retailer opens its link in the browser, removes the bell, lowers the
                // count and clears IsNew in the database.
                app.Do("select Green Grocer");
                Assert.Contains("[browser] https://greengrocer.example/offers", PhonePlatform.Log);
                Assert.Contains("  1: 100200300401-thumbnail.png | Green Grocer", app.Screen);
                Assert.Contains("[Messages (1)]", app.Screen);
                Assert.False(app.Db().Find<RetailersEntity>("100200300401").IsNew);

                // A changed link on the server makes the retailer new again after refresh, and the
                // next selection opens the new link.
                ServerData(app, "retailers.json", "greengrocer.example/offers", "greengrocer.example/autumn");
                app.Do("refresh");
                app.WaitFor("ic_bell_red.png | Green Grocer");
                Assert.Contains("[Messages (2)]", app.Screen);
                app.Do("tab Receipts");
                app.Do("tab Messages");
                app.Do("select Green Grocer");
                Assert.Contains("[browser] https://greengrocer.example/autumn", PhonePlatform.Log);
            }
        }

        [Fact]
        public void Job13_MenuOpensSettingLicenceAndPrivacyAlertsOfflineAndTheGuideEndsWhereItBegan()
        {
            using (var app = new RunningApp())
            {
                app.Do("tab Messages");
                app.Do("menu");
                app.Do("select Initial Screen");
                // The check icon marks the current initial screen, which is the receipt list
                // unless the user changes it.
                Assert.Contains("== Initial Screen ==\nlist #ListScreenView:\n  0: Receipt List Screen | ic_check.png\n  1: Scan Receipt Screen", app.Screen);
                app.Do("back");
                app.Do("menu");
                app.Do("select License");
                Assert.Contains("== License ==\nweb #Browser: url https://www.receiptcloud.example/license", app.Screen);
                app.Do("back");
                // With the network off, Privacy Policy gives the unreachable alert and its page
                // does not open; with the network back on, the page opens.
                app.Do("network off");
                app.Do("menu");
                app.Do("select Privacy Policy");
                app.WaitFor("[alert] Notice: Sorry, we can't reach the server.");
                Assert.DoesNotContain("Privacy Policy", app.Screen);
                app.Do("network on");
                app.Do("menu");
                app.Do("select Privacy Policy");
                Assert.Contains("web #Browser: url https://www.receiptcloud.example/privacy-policy", app.Screen);
                app.Do("back");
                app.Do("menu");
                app.Do("select Guide");
                Assert.Contains("1/6", app.Screen);
                // The guide has six pages; six taps on NextImage finish it and return to the
                // Messages tab where it was opened.
                for (int i = 0; i < 6; i++)
                {
                    app.Do("tap NextImage");
                }
                Assert.Contains("tabs: Receipts | [Messages]", app.Screen);
            }
        }

        [Fact]
        public void Job14_ChoosingTheScannerAsInitialScreenOpensItOnTheNextStart()
        {
            using (var app = new RunningApp())
            {
                app.Do("menu");
                app.Do("select Initial Screen");
                app.Do("select Scan Receipt Screen");
                Assert.Contains("  1: Scan Receipt Screen | ic_check.png", app.Screen);
                // The choice outlives a restart, so the app starts on the scanner.
                app.Restart();
                app.WaitFor("camera: scanning");
                Assert.StartsWith("== Scan Receipt ==", app.Screen);
            }
        }

        [Fact]
        public void Job15_AfterSleepTheScannerScansAgainAndAReceiptThatCameAsleepOpensItsSurvey()
        {
            using (var app = new RunningApp())
            {
                OpenScanner(app);
                // Do returns the screen text after the command.
                Assert.Equal("== home screen (the app sleeps) ==", app.Do("sleep"));
                app.Do("resume");
                // After resume exactly one scanning line appears, so waking does not add a second
                // camera.
                Assert.Single(app.Screen.Split('\n'), line => line == "camera: scanning");
                app.Do("sleep");
                // This beacon arrives while the app sleeps; the receipt is saved and its survey
                // appears after resume.
                app.Do("beacon SM0001 -40");
                app.Do("resume");
                app.WaitFor(Saved);
                Assert.Contains("label: City Books", app.Screen);
            }
        }

        [Fact]
        public void ScanFailures_InvalidReceiptAlreadySavedByAnotherWayAndServerUnreachable()
        {
            using (var app = new RunningApp())
            {
                // Adds a receipt entry with an empty device_id at the start of the list; scanning
                // its code gives the invalid-receipt alert.
                ServerData(app, "receipts.json", "[", "[{\"code\": \"SRX-XX-000901\", \"retailer_id\": \"100200300401\", \"device_id\": \"\", \"receipt_id\": \"XX-000901\"},");
                // Gives beacon SM0001's receipt a QR code, so scanning that code after the beacon
                // has saved the receipt counts as a duplicate.
                ServerData(app, "receipts.json", "\"code\": \"\",\n    \"beacon_id\": \"SM0001\"", "\"code\": \"SRX-CB-000202\",\n    \"beacon_id\": \"SM0001\"");
                OpenScanner(app);
                FailsAndScans(app, "qr SRX-XX-000901", InvalidReceipt);
                app.Do("beacon SM0001 -40");
                app.WaitFor(Saved);
                app.Do("tap OK");
                OpenScanner(app);
                FailsAndScans(app, "qr SRX-CB-000202", Duplicate);
                // With the server stopped, a scan gives the unreachable alert even though the
                // network is on.
                app.Server.Stop();
                FailsAndScans(app, "qr SRX-GG-000101", Unreachable);
                // Only the receipt saved from the beacon is stored.
                Assert.Equal("CB-000202", app.Db().Table<ReceiptsEntity>().Single().ReceiptId);
            }
        }

        [Fact]
        public void BeaconFailures_OtherNamesIgnoredUnknownBeaconAlreadySavedNoNetworkServerUnreachable()
        {
            using (var app = new RunningApp())
            {
                OpenScanner(app);
                // A beacon named XY0001 is ignored: there is no beep and no alert.
                app.Do("beacon XY0001 -40");
                Assert.DoesNotContain("[beep]", PhonePlatform.Log);
                // SM0404 matches no receipt, so it gives the invalid-receipt alert.
                FailsAndScans(app, "beacon SM0404 -40", InvalidReceipt);
                app.Do("beacon SM0001 -40");
                app.WaitFor(Saved);
                app.Do("tap OK");
                OpenScanner(app);
                FailsAndScans(app, "beacon SM0001 -40", Duplicate);
                app.Do("network off");
                // Both a network that is off and a stopped server give the unreachable alert, and
                // neither stores a receipt.
                FailsAndScans(app, "beacon SM0002 -40", Unreachable);
                app.Do("network on");
                app.Server.Stop();
                FailsAndScans(app, "beacon SM0002 -40", Unreachable);
                Assert.Single(app.Db().Table<ReceiptsEntity>());
            }
        }

        [Fact]
        public void MessageCheck_UnchangedLinkStaysReadAGainedLinkIsNewARemovedOneLeavesTheList()
        {
            using (var app = new RunningApp())
            {
                app.Keep("SRX-GG-000101");
                app.Keep("SRX-CB-000201");
                app.Keep("SRX-CC-000301");
                app.Do("tab Messages");
                // Corner Cafe starts with an empty link, so it is left out of the Messages list.
                Assert.DoesNotContain("Corner Cafe", app.Screen);
                app.Do("select City Books");
                app.Do("tab Receipts");
                app.Do("tab Messages");
                app.Do("select Green Grocer");
                // Once both retailers have been read, the tab shows no count.
                Assert.Contains("tabs: Receipts | [Messages]", app.Screen);
                app.Do("tab Receipts");
                app.Keep("SRX-GG-000102");
                // Keeping another receipt from a retailer that is already read does not make it
                // new; the newline after "Messages" shows there is no count.
                Assert.Contains("tabs: [Receipts] | Messages\n", app.Screen);

                ServerData(app, "retailers.json", "\"engagement_url\": \"\"", "\"engagement_url\": \"https://cornercafe.example/menu\"");
                ServerData(app, "retailers.json", "https://greengrocer.example/offers", "");
                // On restart the app reloads the retailers: the link that was gained makes Corner
                // Cafe new, and the one whose link was removed leaves the list.
                app.Restart();
                app.WaitFor("Messages (1)");
                app.Do("tab Messages");
                Assert.Contains("list #MessageListView:\n  0: 100200300402-thumbnail.png | City Books\n"
                    + "  1: 100200300403-thumbnail.png | ic_bell_red.png | Corner Cafe\nimage", app.Screen);
            }
        }

        /// <summary>
        /// Rewrites a server data file in place; asserting that the old text is there makes the
        /// test fail if the data file no longer contains the text to replace.
        /// </summary>
        static void ServerData(RunningApp app, string file, string from, string to)
        {
            var path = Path.Combine(app.ServerData, file);
            var text = File.ReadAllText(path);
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

        /// <summary>
        /// Waiting for the scanning line ensures that the next command reaches a camera that is
        /// already running.
        /// </summary>
        static void OpenScanner(RunningApp app)
        {
            app.Do("tap ScanButton");
            app.WaitFor("camera: scanning");
        }

        /// <summary>The command ends in the alert, and the scanner is scanning again.</summary>
        static void FailsAndScans(RunningApp app, string command, string alert)
        {
            app.Do(command);
            app.WaitFor(alert);
            // After the alert, the scanner screen must still be showing.
            Assert.Contains("== Scan Receipt ==", app.Screen);
            Assert.Contains("camera: scanning", app.Screen);
        }
    }
}
