/*
 * Implements the app's platform file and settings services for Linux, all resolving names against
 * one data folder under the local application data path. That folder is recreated on every read of
 * DataFolder. Saved files, photos, cleaned folders and the old-database lookup all resolve inside
 * it. The first-launch and start-screen flags go through App.UserPreferences; Setup passes a
 * UserPreferences, defined below, to App.Init. UserPreferences keeps its strings in a JSON file in
 * the same folder under a process-wide lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Phone;
using SolvoRix.Model;
using SolvoRix.Utils;
using SolvoRix.View;
using Xamarin.Forms;

[assembly: Dependency(typeof(SolvoRix.Linux.FileHelper))]

namespace SolvoRix.Linux
{
    /// <summary>
    /// Files of the app in its data folder: $XDG_DATA_HOME/SolvoRix (~/.local/share/SolvoRix).
    /// The old app's database, when it was installed before, is receipts.db (Android) or
    /// Receipts.sqlite (iOS) in that folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Resolved on every read: DoNotVerify returns the path even when the folder is missing,
        /// and CreateDirectory then makes it (or does nothing if it exists), so callers can write
        /// into it at once.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SolvoRix");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// A relative filename lands in the data folder; an absolute one comes back unchanged,
        /// since Path.Combine drops the earlier part.
        /// </summary>
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(DataFolder, filename);
        }

        /// <summary>
        /// Any stored value but "true", including a missing key (null), counts as a first launch.
        /// </summary>
        public bool IsFirstLauchingApp()
        {
            return App.UserPreferences.GetString(Constant.DATA_KEY.HAS_LAUCH) != "true";
        }

        public void SetFirstLauching()
        {
            App.UserPreferences.SetString(Constant.DATA_KEY.HAS_LAUCH, "true");
        }

        public void CloseApp()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Overwrites an existing file of the same name and returns the full path written.
        /// </summary>
        public string SaveFile(string filename, byte[] imageData)
        {
            var path = GetLocalFilePath(filename);
            File.WriteAllBytes(path, imageData);
            return path;
        }

        public bool DeleteFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// File.Create truncates an existing file, and the stream is copied from its current
        /// position to its end.
        /// </summary>
        public string SavePhoto(string fileName, Stream stream, string folder)
        {
            var dir = Path.Combine(DataFolder, folder);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, fileName);
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }

        /// <summary>
        /// Empties the folder but keeps it: files first, then each subfolder recursively; false
        /// when the folder does not exist.
        /// </summary>
        public bool CleanFolder(string folder)
        {
            var dir = new DirectoryInfo(Path.Combine(DataFolder, folder));
            if (!dir.Exists)
            {
                return false;
            }
            foreach (var file in dir.GetFiles())
            {
                file.Delete();
            }
            foreach (var sub in dir.GetDirectories())
            {
                sub.Delete(true);
            }
            return true;
        }

        public void Print(ReceiptPrintModel printModel, PaperSizeModel selectedPaperSize)
        {
            // html stays null when there is no web view or its source is not an HtmlWebViewSource;
            // no paper size prints as "default".
            var html = (printModel.Web?.Source as HtmlWebViewSource)?.Html;
            Printer.Print(printModel.Url, html, selectedPaperSize?.Name ?? "default");
            // Posted only after Printer.Print returns, so finish-print listeners run on the main
            // thread.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string>("", Constant.ARMessagingCenter.FINISHPRINT));
        }

        public bool IsFileExist(string path)
        {
            return File.Exists(path);
        }

        public Constant.ScreenIndex GetInitScreen()
        {
            // SetInitScreen stores the enum name; a missing or unparsable value falls back to the
            // receipt list.
            return Enum.TryParse(App.UserPreferences.GetString(Constant.DATA_KEY.SCREEN_INIT), out Constant.ScreenIndex index)
                ? index : Constant.ScreenIndex.SCREEN_LIST_RECEIPT_INDEX;
        }

        public void SetInitScreen(Constant.ScreenIndex index)
        {
            App.UserPreferences.SetString(Constant.DATA_KEY.SCREEN_INIT, index.ToString());
        }

        public double CaculateWidthofText(string text, int textSize)
        {
            // Estimates 0.6 × textSize per character: "Hello" at size 10 gives 5 × 10 × 0.6 = 30;
            // null counts as empty and gives 0.
            return (text ?? "").Length * textSize * 0.6;
        }

        public string GetPathOldDb()
        {
            var path = GetLocalFilePath(Device.RuntimePlatform == Device.iOS ? "Receipts.sqlite" : "receipts.db");
            // Null when no file of the platform's name exists.
            return File.Exists(path) ? path : null;
        }

        public DateTime StringToDateTime(long date)
        {
            // Counts the seconds forward from the fixed UTC instant built here: 86400 gives one
            // day after it.
            return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(date);
        }
    }

    /// <summary>The app's preferences: a JSON object of strings in preferences.json in the data folder.</summary>
    public class UserPreferences : App.IUserPreferences
    {
        /// <summary>
        /// Static, so every UserPreferences instance shares it; it orders reads and writes within
        /// this process only.
        /// </summary>
        static readonly object fileLock = new object();

        static string FilePath => Path.Combine(FileHelper.DataFolder, "preferences.json");

        /// <summary>
        /// The whole file is read on every call; a missing file gives an empty dictionary.
        /// </summary>
        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public string GetString(string key)
        {
            lock (fileLock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void SetString(string key, string value)
        {
            lock (fileLock)
            {
                // Read, change and write under one lock, so two concurrent SetString calls cannot
                // drop each other's keys.
                var values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
