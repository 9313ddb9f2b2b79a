/*
 * Shows a side menu of four entries and, when one is tapped, pushes the matching page onto the
 * Detail navigation stack of the app's MasterDetailPage. The constructor fills listItems and binds
 * it to the list, and the ItemSelected handler routes each tap by its TypeOfMenu value. A shared
 * isLoadItem flag, checked under a lock, stops taps in quick succession from each starting a
 * navigation. The flag is set back to true one second after each tap, and whenever the page
 * appears or disappears.
 */
using SolvoRix.Resx;
using SolvoRix.UI;
using Microsoft.AppCenter.Analytics;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SolvoRix.View
{
    public partial class MenuPage : ContentPage
    {
        private FirstLauchingPage lauchingPage;
        /// <summary>
        /// True means the next tap may navigate. Set to false once a tap is accepted.
        /// </summary>
        public bool isLoadItem = true;
        readonly object lockLoadEditPage = new object();
        public MenuPage()
        {
            this.BindingContext = new MenuPageView();
            this.Title = ARResources.ARSC008_Menu_Title;
            InitializeComponent();

            // The entries with an empty Url push their own pages rather than a web view, so their
            // Url is not read.
            listItems.Add(new MenuItem { NameItem = ARResources.ARSC008_Setting_Init_Screen, Index = TypeOfMenu.MenuSettingInitialScreen, Url = "" });
            listItems.Add(new MenuItem { NameItem = ARResources.ARSC008_License, Index = TypeOfMenu.MenuLicence, Url = ARResources.ARSC008_UrlLicense });
            listItems.Add(new MenuItem { NameItem = ARResources.ARSC008_Privacy_Policy, Index = TypeOfMenu.MenuPrivacyPolicy, Url = ARResources.ARSC008_Url_Privacy_Policy });
            listItems.Add(new MenuItem { NameItem = ARResources.ARSC008_Guideline, Index = TypeOfMenu.MenuGuideline, Url = "" });
            // The list is bound after all four entries are added.
            MenuPageView.ItemsSource = listItems;
        }

        protected override void OnDisappearing()
        {
            isLoadItem = true;

            base.OnDisappearing();
        }
        
        protected override void OnAppearing()
        {
            Analytics.TrackEvent("Menu");
            isLoadItem = true;
            // The navigation bar is shown only on iOS and hidden on every other platform.
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            base.OnAppearing();
           
        }
        public ObservableCollection<MenuItem> listItems = new ObservableCollection<MenuItem>();
        public class MenuItem
        {
            public string NameItem { get; set; }
            public TypeOfMenu Index { get; set; }
            public string Url { get; set; }
        }
        /// <summary>
        /// TempItem has no list entry and no case in the switch, so selecting it would push
        /// nothing.
        /// </summary>
        public enum TypeOfMenu
        {
            MenuSettingInitialScreen = 0,
            MenuLicence = 1,
            MenuPrivacyPolicy = 2,
            MenuGuideline = 3,
            TempItem = 4
        }

        async void MenuPageView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            var item = e.SelectedItem as MenuItem;
            // Clearing the selection below raises this event again with a null item, and that call
            // returns here.
            if (e.SelectedItem == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null; // de-select the row   

            App.MenuIsPresented = false;
            // A web view is built on every tap, but it is pushed only for the license and privacy
            // entries.
            var webPageResult = new WebviewPage(item.Url)
            {
                Title = item.NameItem
            };
            lock (lockLoadEditPage)
            {
                // A tap that arrives while the flag is false is ignored, yet it still reaches the
                // delay and reset below.
                if (isLoadItem)
                {
                    isLoadItem = false;
                    switch (item.Index)
                    {
                        case TypeOfMenu.MenuSettingInitialScreen:
                            (((MasterDetailPage)Application.Current.MainPage).Detail).Navigation.PushAsync(new SettingInitScreenPage());
                            break;
                        case TypeOfMenu.MenuLicence:
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                (((MasterDetailPage)Application.Current.MainPage).Detail).Navigation.PushAsync(webPageResult);
                            }
                            else
                            {
                                // The alert is not awaited, and passing null for cancel leaves
                                // only the OK button.
                                DisplayAlert(ARResources.MESS_AR0008_Title, ARResources.MESS_AR0008_NoInternet, null, ARResources.MESS_AR0008_OK);
                            }
                            break;
                        case TypeOfMenu.MenuPrivacyPolicy:
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                (((MasterDetailPage)Application.Current.MainPage).Detail).Navigation.PushAsync(webPageResult);
                            }
                            else
                            {
                                DisplayAlert(ARResources.MESS_AR0008_Title, ARResources.MESS_AR0008_NoInternet, null, ARResources.MESS_AR0008_OK);
                            }
                            break;
                        case TypeOfMenu.MenuGuideline:
                            // Initial is called on a new guideline page before it is pushed.
                            lauchingPage = new FirstLauchingPage();
                            lauchingPage.Initial();
                            (((MasterDetailPage)Application.Current.MainPage).Detail).Navigation.PushAsync(lauchingPage);
                            break;
                    }
                }

                
            }
            // The wait runs outside the lock. For example, a tap at 0 s clears the flag, a tap at
            // 0.5 s is dropped, and the flag is set back to true at 1 s.
            await System.Threading.Tasks.Task.Delay(1000);
            isLoadItem = true;
        }
    }
}
