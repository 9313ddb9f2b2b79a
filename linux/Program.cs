using System;
using Phone;
using SolvoRix.Model;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.Linux
{
    public static class Program
    {
        public static void Main()
        {
            using (var session = LinuxHead.Start())
            {
                session.Run(Console.In);
            }
        }
    }

    /// <summary>
    /// What the head does before the app loads, as MainActivity does on Android. Tests start the
    /// app through Start() exactly as Main does.
    /// </summary>
    public static class LinuxHead
    {
        static readonly object headSubscriber = new object();

        /// <summary>
        /// The platform (iOS when SOLVORIX_PLATFORM is "iOS", else Android), the server setting
        /// (SOLVORIX_SERVER), the preferences and the web view's flip answer. The platform
        /// services register themselves through [assembly: Dependency].
        /// </summary>
        public static void Setup()
        {
            PhonePlatform.Init(iOS: Environment.GetEnvironmentVariable("SOLVORIX_PLATFORM") == "iOS");

            var server = Environment.GetEnvironmentVariable("SOLVORIX_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                Constant.Url.URL = server.EndsWith("/") ? server : server + "/";
            }

            App.Init(new UserPreferences());
            WebViewerRendererService.ListenToFlipButton();
        }

        public static PhoneSession Start()
        {
            Setup();
            return PhoneSession.Start(() =>
            {
                SubscribeShare();
                if (PhonePlatform.IsIOS)
                {
                    // As the iOS head does when the app becomes active again: the scanner starts.
                    MessagingCenter.Subscribe<string>(headSubscriber, Constant.ARMessagingCenter.ONSTART,
                        _ => MessagingCenter.Send<string>("", Constant.ARMessagingCenter.SETSCANON));
                }
                return new App(PhonePlatform.ScreenWidth, PhonePlatform.ScreenHeight);
            });
        }

        /// <summary>The share sheet answers "OpenShare" as on Android.</summary>
        static void SubscribeShare()
        {
            MessagingCenter.Unsubscribe<Share>(headSubscriber, Constant.ARMessagingCenter.OPENSHARE);
            MessagingCenter.Subscribe<Share>(headSubscriber, Constant.ARMessagingCenter.OPENSHARE,
                share => ShareSheet.Share(share.url, share.subject, share.body));
        }
    }
}
