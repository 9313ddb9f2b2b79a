/*
 * A Xamarin.Forms page that lists stored receipts newest first and lets the user filter them by
 * day, tag and retailer, open one, edit or delete it, or start a QR scan. LoadData rebuilds the
 * full list from QRCodeBusiness. ApplyFilter and UpdateResultsWithFilter narrow it into the list
 * the ListView shows, and UpdateUIafterLoadData sets the empty view and the filter button. Reloads
 * come from OnAppearing (through the App.ReloadRecieptList flag), from pull-to-refresh and from
 * MessagingCenter messages, each running LoadData, ApplyFilter and UpdateUIafterLoadData in that
 * order. On Android the filter control is a toolbar item; on other platforms it is LeftButton in a
 * custom header.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolvoRix.Business;
using SolvoRix.Model;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using System.Linq;
using SolvoRix.Resx;
using System.Windows.Input;
using System;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Device = Xamarin.Forms.Device;
using SolvoRix.Utils;

namespace SolvoRix.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiptsListPage : ContentPage
    {
        /// <summary>
        /// Android-only toolbar button, created in Initial; its icon shows whether a filter can be
        /// added, removed or is unavailable.
        /// </summary>
        public ToolbarItem filterItem;
        /// <summary>
        /// onScan and onFilter stop a second tap from pushing another page, and OnAppearing clears
        /// them. InitQRCodeScreen is set only on Android and is consumed once by LoadQRCodeScan.
        /// </summary>
        bool InitQRCodeScreen = false, _isRefreshing, _hasFilter = false, onScan = false, onFilter = false;
        FilterModel _filterModel;
        /// <summary>
        /// Full set of receipts as last loaded from the store, unfiltered.
        /// </summary>
        ObservableCollection<ReceiptsListPageItem> ARListSolvoRix = new ObservableCollection<ReceiptsListPageItem>();
        /// <summary>
        /// Collection currently bound to the ListView, either all receipts or the filtered subset,
        /// replaced on each update.
        /// </summary>
        ObservableCollection<ReceiptsListPageItem> ARListReceiptsFilter = new ObservableCollection<ReceiptsListPageItem>();

        #region Properties
        /// <summary>
        /// Raises a change notification so bindings see the new value; OnDisappearing resets it to
        /// false.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public FilterModel FilterModel
        {
            get => _filterModel;
            set => _filterModel = value;
        }

        private bool HasFilter
        {
            get => _hasFilter;
            set => _hasFilter = value;
        }
        #endregion

        /// <summary>
        /// Serialises RefreshData so two callers cannot both pass the reload check and load at the
        /// same time.
        /// </summary>
        private object LockRefresh = new object();
        /// <summary>
        /// Makes Initial run only on the first OnAppearing.
        /// </summary>
        private bool First = true;
        /// <summary>
        /// Allows one detail-page push per appearance; Handle_ItemSelected clears it and
        /// OnAppearing sets it again.
        /// </summary>
        private bool isLoadItem = true;
        private object lockLoadEditPage = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public ReceiptsListPage()
        {
            InitializeComponent();
            // Pushes the custom header below the status bar and sizes it to cover both the status
            // bar and the navigation bar height.
            var statusBarHeight = DependencyService.Get<IDevice>().StatusBarHeight;
            this.headerAbsoluteLayout.Padding = new Thickness(0, statusBarHeight, 0, 0);
            this.header.HeightRequest = DependencyService.Get<IDevice>().NavigationBarHeight + statusBarHeight;
        }

        /// <summary>
        /// Edit a particular receipt
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        public void OnEditReceipt(object sender, EventArgs e)
        {
            var mi = (MenuItem)sender;
            // The tapped row's item comes from the menu item's CommandParameter.
            var item = mi.CommandParameter as ReceiptsListPageItem;
            var page = new ReceiptInfoPage(item);
            // Its better with PushAsync, but another bug appears to be occurring when toggling between Edit/Save, best to leave as is PushModalAsync
            Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Deletes a particular receipt
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        public void OnDeleteReceipt(object sender, EventArgs e)
        {
            var mi = (MenuItem)sender;
            var item = mi.CommandParameter as ReceiptsListPageItem;

            //Remove receipt image cached and receipt edited cached
            MessagingCenter.Send(item.TotalID.ReceiptId, "Delete Receipt");


            // The receipt leaves both the full list and the shown list, so the display stays
            // consistent without a reload.
            ARListSolvoRix.Remove(item);

            if (ARListReceiptsFilter.Contains(item))
            {
                ARListReceiptsFilter.Remove(item);
            }

            // If no shown rows are left, the filter is dropped and a reload is forced, so the
            // remaining receipts appear unfiltered instead of an empty list.
            if (ARListReceiptsFilter.Count == 0)
            {
                _filterModel = new FilterModel();
                _hasFilter = false;
                App.ReloadRecieptList = true;
                RefreshData();
            }

        }

        public void RefreshData()
        {
            lock (LockRefresh)
            {
                // Reloads only when another part of the app has set the flag. The flag is cleared
                // before loading, so repeated appearances without changes do no work.
                if (App.ReloadRecieptList)
                {
                    App.ReloadRecieptList = false;
                    LoadData();
                    ApplyFilter();
                    UpdateUIafterLoadData();
                }
            }
        }

        private void LoadData()
        {


            QRCodeBusiness business = new QRCodeBusiness();
            // Walks the enumerator from the business layer, turning each stored record into a list
            // item with its decoded receipt, retailer data and upload time.
            var enumer = business.GetSolvoRixData();
            ARListSolvoRix.Clear();
            while (enumer.MoveNext())
            {
                var item = enumer.Current;
                var receipt = new QRCodedDecoder(item.RetailerId, item.DeviceId, item.ReceiptId); 
                var retailer = business.GetRetailersData(item.RetailerId);
                // The upload time must match the exact pattern; any other format throws here and
                // ends the load.
                DateTime processDate = DateTime.ParseExact(item.Uploaded, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                var listItem = new ReceiptsListPageItem(receipt, item, processDate, retailer,item.Tag);
                ARListSolvoRix.Add(listItem);
            }

            // Shows the full list right after loading; ApplyFilter may then replace it with a
            // filtered one.
            UpdateReceiptsListViewAndItemsSource(ARListSolvoRix);
        }

        /// <summary>
        /// Method to update recipts in the UI
        /// </summary>
        /// <param name="receipts">Issued receipts</param>
        private void UpdateReceiptsListViewAndItemsSource(ObservableCollection<ReceiptsListPageItem> receipts)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Selection is switched off while the source is swapped and restored afterwards,
                // and ItemsSource is nulled first so the ListView rebinds to a fresh, date-sorted
                // copy.
                ReceiptsListView.SelectionMode = ListViewSelectionMode.None;
                ReceiptsListView.ItemsSource = null;
                ReceiptsListView.ItemsSource = ARListReceiptsFilter =
                      new ObservableCollection<ReceiptsListPageItem>(receipts.OrderByDescending(a => a.LastDate));
                ReceiptsListView.SelectionMode = ListViewSelectionMode.Single;
            });
        }

        #region Buttons
        public void UpdateUIafterLoadData()
        {
            // An empty store shows the no-receipts view and disables the filter control: a greyed
            // icon on Android, a dimmed, disabled LeftButton elsewhere.
            if (ARListSolvoRix.Count() == 0)
            {
                NoReceiptsView.IsVisible = true;
				if (Device.RuntimePlatform == Device.Android) {
					filterItem.IconImageSource = ImageSource.FromFile ("ic_add_filter_disable.png");
				} else {
					LeftButton.IsEnabled = false;
					LeftButton.Opacity = 0.3;
				}
            }
			else
            {
                NoReceiptsView.IsVisible = false;
                // With a filter active, the button keeps its remove-filter icon set by
                // UpdateResultsWithFilter.
                if (_hasFilter) return;
				if (Device.RuntimePlatform == Device.Android) {
					filterItem.IconImageSource = ImageSource.FromFile ("ic_add_filter.png");
				} else {
					LeftButton.IsEnabled = true;
					LeftButton.Opacity =1;
				}
            }
        }

        public async void ImageClick(object sender, EventArgs e)
        {
            // The guard stays set after a successful push, so further taps do nothing until
            // OnAppearing clears it; a denied permission clears it at once.
            if (!onScan)
            {
                onScan = true;
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera);
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    status = results[Permission.Camera];
                }
                if (status == PermissionStatus.Granted)
                {
                    await Navigation.PushAsync(new QRCodeScanPage());
                }
                else
                {
                    onScan = false;
                }
            }
        }

        private async void LoadQRCodeScan()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            // Auto-opens the scanner only when camera access is already granted, the one-shot
            // Android flag is still set, and this page is the only one on the navigation stack.
            if (status == PermissionStatus.Granted && InitQRCodeScreen && Navigation.NavigationStack.Count == 1)
            {
                InitQRCodeScreen = false;
                // Waits briefly before the push, so the navigation happens after the current
                // appearance handling.
                await Task.Delay(1);
                await Navigation.PushAsync(new QRCodeScanPage());
            }
        }
        #endregion

        protected override void OnAppearing()
        {
            Analytics.TrackEvent("Receipts List");
            if (First)
            {
                Initial();
                // Auto-scan at startup is attempted only when the app was launched toward the scan
                // screen.
                if (App.ScreenInitIndex == Constant.ScreenIndex.SCREEN_SCAN_RECEIPT_INDEX)
                    LoadQRCodeScan();
            }
            // Coming back to this page re-enables opening a receipt's details.
            isLoadItem = true;
            base.OnAppearing();

            // On first appearance Initial has already loaded and cleared the reload flag, so this
            // only reloads if something set the flag since.
            RefreshData();

            App.IsShowSurvey = false;
            onScan = false;
            onFilter = false;
        }

        protected override void OnDisappearing()
        {
            // Stops the pull-to-refresh indicator when the page is left.
            IsRefreshing = false;
            base.OnDisappearing();
        }

        public void ApplyFilter()
        {
            // A filter counts as active when a day is set (anything other than DateTime.MinValue),
            // or at least one tag or retailer is selected.
            if (!_filterModel.DateFilter.Equals(DateTime.MinValue) || _filterModel.SeletedTags.Count()>0
                 ||  _filterModel.SeletedRetailers.Count() > 0)
            {
                _hasFilter = true;
                UpdateResultsWithFilter();
            }
            else
            {
				// With no criteria, the button goes back to its add-filter icon.
				if (Device.RuntimePlatform == Device.Android) {
					filterItem.IconImageSource = ImageSource.FromFile("ic_add_filter.png");
				} else {
					LeftButton.ImageSource = ImageSource.FromFile("ic_add_filter.png");
				}
                _hasFilter = false;
            }
        }

        public void Initial()
        {
            // The page is its own binding context, so bindings can reach IsRefreshing and
            // RefreshCommand.
            this.BindingContext = this;

            TitleLabel.Text = ARResources.ARSC002_Title;
            lbNoReceipts.Text =  ARResources.ARSC002_Mess_NoReceipt;
            _hasFilter = false;

            App.ReloadRecieptList = false;
            _filterModel = new FilterModel();

			// On Android the scan image gets a tap handler, the custom header is hidden and the
			// filter becomes a toolbar item; other platforms hide the scan image instead.
			if (Device.RuntimePlatform == Device.Android) {
				var tapGestureRecognizerQR = new TapGestureRecognizer ();
				tapGestureRecognizerQR.Tapped += ImageClick;
				ScanButton.Source = "scanbutton";
				ScanButton.GestureRecognizers.Add (tapGestureRecognizerQR);
				header.IsVisible = false;

				filterItem = new ToolbarItem {
					IconImageSource = ImageSource.FromFile ("ic_add_filter.png"),
                    Text = ARResources.ARSC002_Button_Filter
				};
				filterItem.Clicked += (object sender, EventArgs e) => {
					Handle_Filter_Clicked(sender, e);
				};

                ToolbarItems.Add (filterItem);
				InitQRCodeScreen = true;
			} else {
				ScanButton.IsVisible = false;
				TitleLabel.Text = ARResources.ARSC002_Title;
			}

            // Loads directly instead of through RefreshData, because the reload flag was just
            // cleared.
            LoadData();
            UpdateUIafterLoadData();

			// A "Filter" message re-applies the current FilterModel to the loaded list.
			MessagingCenter.Subscribe<string>(this, "Filter", (obj) => {
				ApplyFilter ();
			});

			// A "reloadreceiptlist" message reloads from the store regardless of the
			// App.ReloadRecieptList flag.
			MessagingCenter.Subscribe<string>(this, "reloadreceiptlist", (obj) => {
				lock (ARListSolvoRix) {
				    LoadData();
				    ApplyFilter();
                    UpdateUIafterLoadData();
				}
			});
			// Subscriptions are made once per page instance, because this runs only on the first
			// appearance.
			First = false;
        }

        // Called when edit is selected for item in ListView
        public void OnEdit(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            // Shows an alert naming the row's CommandParameter.
            DisplayAlert("More Context Action", mi.CommandParameter + " more context action", "OK");
        }

        // Called when delete is selected for item in ListView
        public void OnDelete(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            DisplayAlert("Delete Context Action", mi.CommandParameter + " delete context action", "OK");
        }

        #region Filter // Setting Buttons handling

        /// <summary>
        /// Show filter
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="e"></param>
        void Handle_Filter_Clicked(object sender, EventArgs e)
        {
            if (!onFilter)
            {
                // Nothing to filter when no receipts are loaded.
                if (ARListSolvoRix.Count == 0) return;
                if (!_hasFilter)
                {
                    onFilter = true;
                    var filterPage = new FilterPage();
                    // Without an active filter, the model's criteria are cleared before it is
                    // handed to FilterPage, which opens with empty selections.
                    _filterModel.DateFilter = DateTime.MinValue;
                    _filterModel.SeletedTags.Clear();
                    _filterModel.SeletedRetailers.Clear();
                    filterPage.FilterModel = _filterModel;
                    // Its better with PushAsync, but another bug appears to be occurring when toggling between Edit/Save, best to leave as is PushModalAsync
                    Navigation.PushModalAsync(filterPage);
                }
                else
                {
                    // With a filter active, the same button removes it: fresh criteria, add-filter
                    // icon, and the full list shown again.
                    _filterModel = new FilterModel();
					if (Device.RuntimePlatform == Device.Android) {
						filterItem.IconImageSource = ImageSource.FromFile ("ic_add_filter.png");

					} else {
						LeftButton.ImageSource = ImageSource.FromFile("ic_add_filter.png");
					}
					_hasFilter = false;
					UpdateResultsWithFilter ();
                }
            }
        }
        /// <summary>
        /// To setting screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Handle_Setting_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage());
        }
        /// <summary>
        /// View receipt detail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            lock (lockLoadEditPage)
            {
                if (isLoadItem)
                {
                    if (e.SelectedItem == null) return;
                    // Blocks further pushes until OnAppearing sets the flag again, so quick double
                    // taps open only one detail page.
                    isLoadItem = false;
                    ((ListView)sender).SelectedItem = null;
                    OnPropertyChanged(nameof(Handle_ItemSelected));
                    var selectedItem = e.SelectedItem as ReceiptsListPageItem;
                    var receiptsDetailPage = new ReceiptsDetailPage(selectedItem.ReceiptId, selectedItem.RetailerName);
                    Navigation.PushAsync(receiptsDetailPage);
                }
            }
        }

        /// <summary>
        /// Update received receipts list
        /// assign last result for items
        /// </summary>
        bool UpdateResultsWithFilter()
        {
            // Returns false when the filter matched nothing, and true once the ListView has been
            // updated.
            ObservableCollection<ReceiptsListPageItem> receipts = new ObservableCollection<ReceiptsListPageItem>();
     
            // A receipt is kept only if it passes every criterion that is set: same day, at least
            // one matching tag, and a matching retailer.
            if (_hasFilter)
            {
                foreach (ReceiptsListPageItem item in ARListSolvoRix)
                {
                    if (!_filterModel.DateFilter.Equals(DateTime.MinValue))
                    {
                        // Both dates are formatted to year, month name and day, so the time of day
                        // is ignored: two receipts from the same day at different hours give equal
                        // strings.
                        string ItemDate = item.LastDate.ToString("yyyy MMMMM dd");
                        string FilterModelDate = _filterModel.DateFilter.ToString("yyyy MMMMM dd");
                        if (!ItemDate.Equals(FilterModelDate)) continue;
                    }
                    if (_filterModel.SeletedTags.Count() > 0)
                    {
                        bool HasTag = false;
                        foreach(var tag in _filterModel.SeletedTags)
                        {
                            // A tag matches only when the receipt has that tag marked as selected,
                            // on either its business or its personal tag.
                            if  (tag.Equals(item.TagBusiness.Name) && item.TagBusiness.IsSelected ||  tag.Equals(item.TagPersonal.Name) && item.TagPersonal.IsSelected)
                            {
                                HasTag = true;
                                break;
                            }
                        }
                        if (!HasTag) continue;
                    }
                    if (_filterModel.SeletedRetailers.Count()>0)
                    {
                        bool HasRetailer = false;
                        foreach(string retailer in _filterModel.SeletedRetailers)
                        {
                            if(retailer.Equals(item.RetailerName))
                            {
                                HasRetailer = true;
                                break;
                            }
                        }
                        if (!HasRetailer) continue;
                    }
                    receipts.Add(item);
                }

                // No matches: the filter is discarded and an alert is shown. The ListView keeps
                // whatever it showed before, and the caller sees false.
                if (receipts.Count() == 0)
                {
                    _filterModel = new FilterModel();
                    _hasFilter = false;
                    DisplayAlert( ARResources.MESS_AR0008_Title,  ARResources.MESS_AR0008_NoReceiptsFound, "OK");
                    return false;
                }
                else
                {
					if (Device.RuntimePlatform == Device.Android) {
						filterItem.IconImageSource = ImageSource.FromFile ("ic_toolbar_remove_filter.png");
					} else {
						// On non-Android platforms a successful filter also hides the navigation
						// bar and switches LeftButton to the remove-filter icon.
						NavigationPage.SetHasNavigationBar (this, false);
						LeftButton.ImageSource = ImageSource.FromFile ("ic_toolbar_remove_filter.png");
					}
                }
            }
            else
            {
                // Without a filter the full list is shown; UpdateReceiptsListViewAndItemsSource
                // still makes a sorted copy.
                receipts = ARListSolvoRix;
            }

            UpdateReceiptsListViewAndItemsSource(receipts);
            return true;
        }
        #endregion

        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is built on each read. It can run only while the ListView is not
                // already refreshing.
                return new Command(
                    execute: () =>
                    {
                        // Every image cache is cleared first. Then, on the main thread, data is
                        // reloaded and re-filtered without checking the reload flag, and the
                        // refresh indicator is turned off at the end.
                        FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All).ContinueWith(_ =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LoadData();
                                ApplyFilter();
                                UpdateUIafterLoadData();
                                // Check if there is new receipt received by deeplink, sent by CallBackPage.xaml.cs
                                MessagingCenter.Send("", "checkbackurl");
                                // Sends "getimage" under the "refeshkmessage" key so any
                                // subscribers can respond after the reload.
                                MessagingCenter.Send("getimage", "refeshkmessage");
                                ReceiptsListView.IsRefreshing = false;
                            });
                        });
                    },
                    canExecute: () => { return !ReceiptsListView.IsRefreshing; });
            }
        }
    }
}
