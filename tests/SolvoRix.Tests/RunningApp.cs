using System;
using System.IO;
using Phone;
using ReceiptServer;
using SolvoRix.Linux;
using SolvoRix.Utils;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvoRix.Tests
{
    /// <summary>
    /// The app started as linux/ starts it, on the phone stand-in, in a fresh data folder, with the
    /// receipt cloud stand-in (on a copy of its data) running in this process.
    /// </summary>
    public sealed class RunningApp : IDisposable
    {
        public readonly Server Server = new Server();
        public readonly string ServerData;
        public readonly string Home;
        public PhoneSession Phone { get; private set; }

        public RunningApp(bool guideDone = true, bool iOS = false, Action before = null)
        {
            Home = Directory.CreateTempSubdirectory("solvorix-home").FullName;
            ServerData = Directory.CreateTempSubdirectory("solvorix-server").FullName;
            Copy(Server.DefaultDataDir, ServerData);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            Environment.SetEnvironmentVariable("SOLVORIX_PLATFORM", iOS ? "iOS" : null);
            Environment.SetEnvironmentVariable("SOLVORIX_SERVER", Server.Start(ServerData));
            if (guideDone)
            {
                new UserPreferences().SetString(Constant.DATA_KEY.HAS_LAUCH, "true");
            }
            before?.Invoke();
            Phone = LinuxHead.Start();
        }

        public string DataFolder => FileHelper.DataFolder;

        public string Do(string command) => Phone.Do(command);

        public string Screen => Phone.Screen();

        public void WaitFor(string text, int timeoutMs = 10000) =>
            Assert.True(Phone.WaitFor(text, timeoutMs), "never saw \"" + text + "\" on:\n" + Phone.Screen());

        /// <summary>Starts the app again on the same data, as a user does after closing it.</summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = LinuxHead.Start();
        }

        /// <summary>Scans a QR code from the receipt list and answers the survey with OK.</summary>
        public void Keep(string code)
        {
            Do(PhonePlatform.IsIOS ? "tab 1" : "tap ScanButton");
            WaitFor("camera: scanning");
            Do("qr " + code);
            WaitFor("== SurveyPage ==");
            Do("tap OK");
            Do(PhonePlatform.IsIOS ? "tab 0" : "screen");
            WaitFor("list #ReceiptsListView");
        }

        public SQLiteConnection Db() => new SQLiteConnection(Path.Combine(DataFolder, "SolvoRix.db3"));

        public void Dispose()
        {
            Phone.Dispose();
            Server.Stop();
            Directory.Delete(Home, true);
            Directory.Delete(ServerData, true);
        }

        static void Copy(string from, string to)
        {
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to));
            }
        }
    }
}
