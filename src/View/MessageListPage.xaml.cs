/*
 * Shows a list of retailers that have a non-empty engagement URL, sorted by name, and opens the
 * chosen retailer's URL in the device browser. LoadData rebuilds the list on the first appearance,
 * on a "reloadreceiptlist" message and on a "refeshkmessage" message with a non-empty payload; an
 * empty "refeshkmessage" payload only ends the refresh state. Pull-to-refresh clears the image
 * caches and sends "checkmessage", which the page also sends on every appearance. Selecting a row
 * marks the retailer as read in the cell and in storage, then sends "MessageUnread". On Android, a
 * scan image checks the camera permission before it pushes the QR scan page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SolvoRix.Model;
using SolvoRix.Business;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using FFImageLoading;

namespace SolvoRix.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListPage : ContentPage {
        private QRCodeBusiness QRBussiness;

        private bool _isRefreshingMessage;

        /// <summary>
        /// Raises change notification so that bindings against this page see the refresh state,
        /// since Initial sets the page as its own BindingContext.
        /// </summary>
        public bool IsRefreshingMessage {
            set {
                _isRefreshingMessage = value;
                OnPropertyChanged("IsRefreshingMessage");
            }
            get {
                return _isRefreshingMessage;
            }
        }

        /// <summary>
        /// isLoadItem blocks repeated selections until OnAppearing resets it, and onScan blocks
        /// repeated scan taps in the same way.
        /// </summary>
        bool isLoadItem = true;
        bool onScan = false;
        private object lockLoadEditPage = new object();

        ObservableCollection<MessageListPageItem> ARListAllRetailer =
            new ObservableCollection<MessageListPageItem>();

        /// <summary>
        /// Static, so every instance of this page shares one lock and LoadData runs one call at a
        /// time.
        /// </summary>
        static Object lockObjct = new Object();

        public MessageListPage() {
            InitializeComponent();
            var statusBarHeight = DependencyService.Get<IDevice>().StatusBarHeight;
            // Pushes content below the status bar and sizes the header to hold both bars.
            headerAbsoluteLayout.Padding = new Thickness(0, statusBarHeight, 0, 0);
            header.HeightRequest = DependencyService.Get<IDevice>().NavigationBarHeight + statusBarHeight;

            // Subscribed in the constructor, so it is active before the first appearance.
            MessagingCenter.Subscribe<string>(this, "refeshkmessage", (obj) => {
                if (obj == "") {
                    IsRefreshingMessage = false;
                } else {
                    LoadData();
                }

            }, null);

        }

        /// <summary>
        /// Example: Zeta and Alpha with URLs and Beta with an empty URL give the rows Alpha, Zeta.
        /// </summary>
        private void LoadData() {
            lock (lockObjct) {
                QRBussiness = new QRCodeBusiness();
                IEnumerator<RetailersEntity> retailersData = QRBussiness.GetAllRetailersData();

                ARListAllRetailer = new ObservableCollection<MessageListPageItem>();

                while (retailersData.MoveNext()) {
                    if (retailersData.Current.EngagementUrl != null && !retailersData.Current.EngagementUrl.Equals("")) {
                        RetailersEntity retailer = retailersData.Current;
                        MessageListPageItem s = new MessageListPageItem(retailer);
                        ARListAllRetailer.Add(s);
                    }
                }
                // OrderBy produces a new sorted collection rather than reordering the existing
                // one.
                ARListAllRetailer = new ObservableCollection<MessageListPageItem>(ARListAllRetailer.OrderBy(a => a.RetailerName));

                // Clearing ItemsSource first makes the ListView rebind to the new collection.
                MessageListView.ItemsSource = null;
                MessageListView.ItemsSource = ARListAllRetailer;
                MessagingCenter.Send("", "MessageUnread");
            }
        }

        /// <summary>
        /// Clearing SelectedItem raises this handler again with a null item, which returns at the
        /// null check without using up the guard.
        /// </summary>
        void MessageSelected(object sender, SelectedItemChangedEventArgs e) {
            ((ListView)sender).SelectedItem = null;

            lock (lockLoadEditPage) {
                if (isLoadItem) {
                    if (e.SelectedItem == null) return;
                    isLoadItem = false;

                    // On iOS the guard is released at once, so later taps work without the page
                    // reappearing.
                    if (Device.RuntimePlatform == Device.iOS) {
                        isLoadItem = true;
                    }

                    MessageListPageItem currentSelect = e.SelectedItem as MessageListPageItem;
                    currentSelect.IsNew = false;
                    currentSelect.Color = Color.FromHex(Constant.ColorHex.TEXT_CELL_COLOR_BLUE);
                    OnPropertyChanged("MessageSelected");

                    // Saves the read state so the retailer stays marked read after the list
                    // reloads.
                    QRCodeBusiness QRBussiness = new QRCodeBusiness();
                    RetailersEntity retalerObject = QRBussiness.GetRetailersData(currentSelect.RetailerId);
                    retalerObject.IsNew = false;
                    QRBussiness.UpdateRetailers(retalerObject);

                    String uri = currentSelect.EngagementUrl;

                    Analytics.TrackEvent("Open Engagement Url",
                          new Dictionary<String, String> {
                           { "RetailerId",currentSelect.RetailerId},
                            { "RetailerName", currentSelect.RetailerName},
                            { "URI", uri}
                          });

                    // new Uri throws UriFormatException when the stored URL is not a valid
                    // absolute URI.
                    Device.OpenUri(new Uri(uri));
                    ((ListView)sender).SelectedItem = null;
                    MessagingCenter.Send("", "MessageUnread");
                }
            }
        }

        /// <summary>
        /// Ensures Initial, with its subscription and first load, runs only on the first
        /// appearance.
        /// </summary>
        bool firstTime = true;

        protected override void OnAppearing() {
            Analytics.TrackEvent("Setting Init Screen");
            if (firstTime) {
                Initial();
            }
            MessagingCenter.Send("", "checkmessage");
            base.OnAppearing();
            // Resets the guards, so a selection or scan that left the page is allowed again on
            // return.
            isLoadItem = true;
            IsRefreshingMessage = false;
            onScan = false;
            MessagingCenter.Send("", "MessageUnread");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initial() {
            BindingContext = this;
            if (Device.RuntimePlatform == Device.Android) {
                header.IsVisible = false;
            }
            NavigationPage.SetHasNavigationBar(this, false);
            TitleLabel.Text = ARResources.ARSC007_Message_Title;

            MessagingCenter.Subscribe<string>(this, "reloadreceiptlist", (obj) => {
                lock (ARListAllRetailer) {
                    LoadData();
                }

            }, null);

            // Android hides the header and uses a tappable image for scanning, while other
            // platforms hide that image.
            if (Device.RuntimePlatform == Device.Android) {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += ImageClick;

                ScanButton.Source = "scanbutton";
                ScanButton.GestureRecognizers.Add(tapGestureRecognizer);

                header.IsVisible = false;
            } else {
            	ScanButton.IsVisible = false;
                TitleLabel.Text = ARResources.ARSC007_Message_Title;
            }

            LoadData();
            firstTime = false;
        }

        void Handle_Setting_Clicked(object sender, EventArgs e) {
            Navigation.PushAsync(new MenuPage());
        }

        public async void ImageClick(object sender, EventArgs e) {
            if (!onScan) {
                onScan = true;
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != PermissionStatus.Granted) {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera);

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                    // The status is replaced by the result of the request, so a grant in the
                    // prompt is honoured.
                    status = results[Permission.Camera];
                }

                if (status == PermissionStatus.Granted) {
                    await Navigation.PushAsync(new QRCodeScanPage());
                } else {
                    // Resets onScan on denial so the user can tap again. On a grant it stays set
                    // until OnAppearing.
                    onScan = false;
                }
            }
        }
        
        /// <summary>
        /// Because the property is expression-bodied, each read creates a new Command.
        /// </summary>
        public ICommand RefreshCommandMessage =>
            new Command(() => {
                IsRefreshingMessage = true;
                ImageService.Instance.InvalidateMemoryCache();
                // The disk cache clear is started without awaiting, so "checkmessage" can be sent
                // before it finishes.
                ImageService.Instance.InvalidateDiskCacheAsync();
                MessagingCenter.Send("", "checkmessage");
            });
    }
}
