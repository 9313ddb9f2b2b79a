/*
 * Supplies the Linux head's small platform services, each registered with DependencyService by the
 * assembly attributes. They provide fixed screen insets, a culture taken from LANG, a beep printed
 * through PhonePlatform, the data folder as a base URL, and the Bluetooth LE plugin's shared
 * instance.
 */
using System;
using System.Globalization;
using Phone;
using Plugin.BLE;
using SolvoRix.Utils;
using Xamarin.Forms;

[assembly: Dependency(typeof(SolvoRix.Linux.DeviceService))]
[assembly: Dependency(typeof(SolvoRix.Linux.Localize))]
[assembly: Dependency(typeof(SolvoRix.Linux.AudioService))]
[assembly: Dependency(typeof(SolvoRix.Linux.BaseUrl))]
[assembly: Dependency(typeof(SolvoRix.Linux.BlutoothLE))]

namespace SolvoRix.Linux
{
    /// <summary>The phone's screen insets, as on an Android phone without a notch.</summary>
    public class DeviceService : IDevice
    {
        public bool HasTorch => true;
        public double StatusBarHeight => 24;
        public double NavigationBarHeight => 56;
        public Thickness SafeArea => new Thickness(0);
    }

    /// <summary>The user's language: LANG (e.g. de_DE.UTF-8), else the process's UI culture.</summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            // Keeps the part before any '.' or '@': "de_DE.UTF-8" gives "de_DE"; an unset LANG
            // gives "".
            var lang = (Environment.GetEnvironmentVariable("LANG") ?? "").Split('.', '@')[0];
            // Empty, "C" and "POSIX" name no language, so the process's UI culture is used.
            if (lang == "" || lang == "C" || lang == "POSIX")
            {
                lang = CultureInfo.CurrentUICulture.Name;
            }
            var platformCulture = new PlatformCulture(lang);
            if (platformCulture.PlatformString == null)
            {
                return CultureInfo.InvariantCulture;
            }
            // Tries the full platform string, then only its language code, then the invariant
            // culture, so an unknown culture never throws out of here.
            try
            {
                return new CultureInfo(platformCulture.PlatformString);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(platformCulture.LanguageCode);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            // Sets both so formatting and resource lookup follow the same culture.
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    /// <summary>The speaker is a device: the phone prints the beep.</summary>
    public class AudioService : IAudioService
    {
        public void Beep()
        {
            PhonePlatform.Print("[beep]");
        }
    }

    /// <summary>The web assets' folder (the data folder) as a file:// URL ending in '/'.</summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return new Uri(FileHelper.DataFolder + "/").AbsoluteUri;
        }
    }

    public class BlutoothLE : IARBlutoothLE
    {
        public Plugin.BLE.Abstractions.Contracts.IBluetoothLE Current()
        {
            return CrossBluetoothLE.Current;
        }
    }
}
