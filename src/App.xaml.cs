/*
 * Builds one root page with a side menu and a detail area, then shows either a first-run page or
 * the receipt list inside a navigation bar. Other pages use static members to swap the detail
 * page, show or hide the menu, and read screen size, the Bluetooth adapter and vibration. All menu
 * members go through the root page made in the constructor, so the constructor must run first.
 * Startup also creates database tables, empties a temp folder, keeps the latest scanned item and
 * applies the current culture. Lifecycle overrides start AppCenter reporting and broadcast string
 * messages.
 */
using System;

using Xamarin.Forms;
using SolvoRix.View;
using SolvoRix.Business;

using SolvoRix.Utils;
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Service;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE;

namespace SolvoRix
{
    public partial class App : Application
    {
        #region attributes

        /// <summary>
        /// Null until the constructor assigns it, so MenuIsPresented, ChangeRoot or SetIsMenuPage
        /// called earlier throws a NullReferenceException.
        /// </summary>
        static RootPage _ARRootPage = null;

        /// <summary>
        /// Set by each "ScanQRCodeSuccess" message, each one overwriting the last; nothing in this
        /// class clears it.
        /// </summary>
        public static ReceiptsListPageItem scanItem = null;

        public static bool IsShowSurvey = false;

        #endregion
        public static bool ReloadRecieptList { get; set; }

        #region BLE
        public static int ScreenHeight { get; private set; }

        public static int ScreenWidth { get; private set; }

        public static IAdapter BluetoothAdapter { get; private set; }

        public static Utils.Constant.ScreenIndex ScreenInitIndex { get; set; }

        public static Plugin.Vibrate.Abstractions.IVibrate Vibrate
        {
            get
            {
                return Plugin.Vibrate.CrossVibrate.Current;
            }
        }

        #endregion

        public App(int width, int height)
        {
            ScreenWidth = width;
            ScreenHeight = height;
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the adapter comes from a platform service registered with
                // DependencyService; other platforms use the plugin's shared instance.
                BluetoothAdapter = DependencyService.Get<IARBlutoothLE>().Current().Adapter;
            }
            else
            {
                BluetoothAdapter = CrossBluetoothLE.Current.Adapter;
            }

            // Plugin.BLE takes this in milliseconds, so 300000 ms lets one scan run for five
            // minutes.
            BluetoothAdapter.ScanTimeout = 300000;
            BluetoothAdapter.ScanMode = ScanMode.LowLatency;

            _ARRootPage = new RootPage
            {
                Master = new MenuPage()
            };

            // Create Db
            AuthenticationBusiness authenticationBusiness = new AuthenticationBusiness();
            // Called before any page is constructed, so the tables exist by the time the first
            // page is built.
            authenticationBusiness.CreateTableNew();

            // Clear folder Temp
            DependencyService.Get<IFileHelper>().CleanFolder("Temp");

            Page mainPage;
            var isFirstLauching = DependencyService.Get<IFileHelper>().IsFirstLauchingApp();

            ScreenInitIndex = DependencyService.Get<IFileHelper>().GetInitScreen();

            // A false first-launch flag opens the receipt list; true opens FirstLauchingPage.
            if (isFirstLauching == false)
            {
                mainPage = new SolvoRixPage();
            }
            else
            {
                mainPage = new FirstLauchingPage();
            }
            // Only works because _ARRootPage was assigned above; ChangeRoot writes to its Detail.
            ChangeRoot(mainPage);

            _ARRootPage.IsPresentedChanged += HideNavBar;

            MainPage = _ARRootPage;

            //Register download image service
            ARDownloadService.RegisterDownloadImageService(this);

            // Trigger when scan success in ScanQRCodePage
            MessagingCenter.Subscribe<ReceiptsListPageItem>(this, "ScanQRCodeSuccess", obj => scanItem = obj);

            var currCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            ARResources.Culture = currCulture;
            DependencyService.Get<ILocalize>().SetLocale(currCulture);
        }

        private void HideNavBar(object sender, EventArgs args)
        {
            // If the menu was hidden by SetIsMenuPage(false) but gets presented anyway, it is
            // closed again. That raises this event once more, and MenuIsPresented is then false,
            // so it stops there.
            if (!_ARRootPage.Master.IsVisible)
            {
                if (MenuIsPresented)
                {
                    MenuIsPresented = false;
                }
            }
        }

        #region Menu

        public static bool MenuIsPresented
        {
            get => _ARRootPage.IsPresented;
            set => _ARRootPage.IsPresented = value;
        }

        public static void ChangeRoot(Page page)
        {
            var nv = new NavigationPage(page)
            {
                BarBackgroundColor = Color.FromHex(Constant.ColorHex.NAVIGATION_BAR_COLOR),
                BarTextColor = Color.White
            };
            _ARRootPage.Detail = nv;
        }

        public static void SetIsMenuPage(bool isVisible)
        {
            _ARRootPage.Master.IsVisible = isVisible;
            // Swipe gestures follow visibility, so a hidden menu cannot be swiped open.
            _ARRootPage.IsGestureEnabled = (isVisible == true) ? true : false;
            if (isVisible)
            {
                (_ARRootPage.Master as MenuPage).isLoadItem = true;
            }
        }

        #endregion


        protected override void OnStart()
        {
            Microsoft.AppCenter.AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            // Starts AppCenter with both Analytics and Crashes at verbose logging.
            Microsoft.AppCenter.AppCenter.Start("ios={IOS_APP_SECRET};android={ANDROID_APP_SECRET}", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));

            // Start and resume both send "checkmessage" with an empty sender.
            MessagingCenter.Send<string>("", "checkmessage");
        }


        protected override void OnSleep()
        {
            MessagingCenter.Send<string>("abc", "onsleep");
        }

        protected override void OnResume()
        {
            MessagingCenter.Send<string>("", "checkmessage");
            MessagingCenter.Send<string>("abc", "onstart");
        }

        public interface IUserPreferences
        {
            void SetString(string key, string value);
            string GetString(string key);
        }

        public static IUserPreferences UserPreferences { get; private set; }

        /// <summary>
        /// UserPreferences stays null until a platform project calls this with its own
        /// implementation.
        /// </summary>
        public static void Init(IUserPreferences userPreferencesImpl)
        {
            UserPreferences = userPreferencesImpl;
        }
    }
}
