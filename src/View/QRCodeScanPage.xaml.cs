/*
 * Runs a scanner screen that watches for QR codes through the ZXing camera view and for nearby
 * Bluetooth devices through the app's adapter. A detected code or device name is stored in
 * currentCode and broadcast over MessagingCenter as "ScanQRCode" or "VerifyBeacon". A later
 * "ScanQRCodeSuccess" whose Code matches currentCode opens a SurveyPage modally, while
 * "ScanQRCodeFail" shows an alert and re-arms scanning. The isScan flag gates both sources so one
 * detection is handled at a time. OnAppearing and OnDisappearing add and remove the result
 * subscriptions, and app lifecycle messages pause or resume the page or open a pending survey held
 * in App.scanItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using SolvoRix.View;
using SolvoRix.Resx;
using SolvoRix.Utils;
using SolvoRix.Model;
using SolvoRix.Business;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using FFImageLoading.Forms.Placeholders;
using FFImageLoading;
using Plugin.Connectivity;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using Plugin.Vibrate.Abstractions;

namespace SolvoRix.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QRCodeScanPage : ContentPage
	{
		private ZXingScannerView zxing;
		private ActivityIndicator loading;
		private CustomizeZxingView overlay = new CustomizeZxingView();
		private SurveyPage page;
		private QRCodeBusiness QRBuss = new QRCodeBusiness();
		private Grid grid;
		/// <summary>
		/// Shared gate for QR results and Bluetooth discoveries; each handler clears it before
		/// acting, and ShowMessages or OnAppearing set it back to true.
		/// </summary>
		private bool isScan = true;
		private Label QRScanScreenMess = new Label();
		/// <summary>
		/// Last code or device name sent for verification; success replies are acted on only when
		/// their Code equals it, so replies for earlier scans are ignored.
		/// </summary>
		private string currentCode = "";
		/// <summary>
		/// Makes Initial run only on the first OnAppearing, so its handlers and subscriptions are
		/// registered once.
		/// </summary>
		private bool firstTime = true;
		private object LockLoadSurvey = new object();
		/// <summary>
		/// Minimum RSSI in dBm for a device to count as near, set per platform in Initial.
		/// </summary>
		private int threshold;
		/// <summary>
		/// Stops alerts from stacking; see ShowMessages.
		/// </summary>
		private bool canShowAlert = true;
		private object lockerAlertObject = new object();
		private object lockCurrentCode = new object();

		public QRCodeScanPage()
		{
			InitializeComponent();

			// set height for header, porpose for fullscreen mode in Android
			var header_height = DependencyService.Get<IDevice>().StatusBarHeight;
			headerAbsoluteLayout.Padding = new Thickness(0, header_height, 0, 0);
			header.HeightRequest = DependencyService.Get<IDevice>().NavigationBarHeight + header_height;
		}

		private void Initial()
		{

			if (Device.RuntimePlatform != "iOS")
            {
				threshold = -50;
				MessagingCenter.Subscribe<String>(this, "onstart", (obj) =>
				{
					// With a pending survey item and no survey showing, its cached thumbnail is
					// invalidated so a fresh image loads, then the survey opens; otherwise the
					// four views cleared by "onsleep" are added back.
					lock (LockLoadSurvey)
					{
						//Check & go to Survey Screen
						if (App.scanItem != null && !App.IsShowSurvey)
						{
							ImageSource source = App.scanItem.ThumbImage;
							CachedImage.InvalidateCache(source, CacheType.All, true);

							loading.IsVisible = false;
							QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
							App.ReloadRecieptList = true;
							zxing.IsScanning = false;
							App.IsShowSurvey = true;
							page = new SurveyPage(App.scanItem);
							Navigation.PushModalAsync(page);

						}
						else
						{
							grid.Children.Add(zxing);
							grid.Children.Add(overlay);
							grid.Children.Add(loading);
							grid.Children.Add(QRScanScreenMess);
						}
					}
					// Cleared in every case, so a pending item is opened at most once per resume.
					App.scanItem = null;
				});

				MessagingCenter.Subscribe<String>(this, "onsleep", (obj) =>
				{
					grid.Children.Clear();
				});
            }

			else
            {
				// iOS needs a stronger signal than other platforms: -45 rejects an Rssi of -48
				// that -50 would accept.
				threshold = -45;
				MessagingCenter.Subscribe<String>(this, "setscanon", (obj) =>
				{
					lock (LockLoadSurvey)
					{
						//Check & go to Survey Screen
						if (App.scanItem != null && !App.IsShowSurvey)
						{
							ImageSource source = App.scanItem.ThumbImage;
							CachedImage.InvalidateCache(source, CacheType.All, true);

							loading.IsVisible = false;
							QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
							App.ReloadRecieptList = true;
							zxing.IsScanning = false;
							App.IsShowSurvey = true;
							page = new SurveyPage(App.scanItem);
							Navigation.PushModalAsync(page);

						}
						else
							OnAppearing();
					}
					App.scanItem = null;
				});

				MessagingCenter.Subscribe<String>(this, "onsleep", (obj) =>
				{
					// On iOS sleep is handled as a full disappearance.
					OnDisappearing();
				});
			}
			
			// Registered once; while the page is hidden the adapter scan is stopped rather than
			// this handler removed.
			App.BluetoothAdapter.DeviceDiscovered += DeviceDiscovered;
			grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			PageTitle.Text = ARResources.MESS_AR0002_Title;
			QRScanScreenMess = new Label
			{
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 0, 5),
				IsEnabled = true,
				IsVisible = true,
				FontSize = Font.SystemFontOfSize(20).FontSize,
				HorizontalTextAlignment = TextAlignment.Center
			};
			QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
			// Limits decoding to QR codes.
			var options = new MobileBarcodeScanningOptions
			{
				PossibleFormats = new List<ZXing.BarcodeFormat>
				{ ZXing.BarcodeFormat.QR_CODE}
			};
			zxing = new ZXingScannerView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Options = options
			};

			zxing.OnScanResult += (result) =>
			{
				// The result callback is marshalled to the main thread so the isScan check and UI
				// updates happen there.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (isScan)
					{
						isScan = false;
						App.Vibrate.Vibration(TimeSpan.FromMilliseconds(500));
						DependencyService.Get<IAudioService>().Beep();
						// A true result is reported as a duplicate through "ScanQRCodeFail", which
						// reaches ShowMessage and re-arms scanning.
						if (QRBuss.GetQRCode(result.Text))
						{
							MessagingCenter.Send<string>(ARResources.MESS_AR0008_Duplicate, "ScanQRCodeFail");
						}
						else
						{
							loading.IsVisible = true;
							QRScanScreenMess.Text = ARResources.MESS_AR0002_Wait;
							if (CrossConnectivity.Current.IsConnected)
							{
								// Written under the same lock DeviceDiscovered uses for
								// currentCode.
								lock (lockCurrentCode)
								{
									currentCode = result.Text;
									MessagingCenter.Send<string>(currentCode, "ScanQRCode");
								}
							}
							else
							{
								// ShowMessage re-arms isScan, so a new scan can be tried.
								ShowMessage(ARResources.MESS_AR0008_NoInternet);
							}
						}

					}
				});
			};

			loading = new ActivityIndicator
			{
                HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsRunning = true,
				Color = Color.Blue
			};

			loading.BackgroundColor = Color.Transparent;
			loading.IsVisible = false;

			if (DependencyService.Get<IDevice>().HasTorch)
			{
				// Register for the event
				overlay.FlashButtonClicked += (sender, e) =>
				{
					// The icon is swapped to match the new torch state.
					zxing.IsTorchOn = !zxing.IsTorchOn;
					if (zxing.IsTorchOn)
					{
						overlay.ImageFlash.Source = "ic_no_flash";
					}
					else
					{
						overlay.ImageFlash.Source = "ic_flash";
					}

				};
			}
			else
				overlay.ImageFlash.Source = null;

			grid.Children.Add(zxing);
			grid.Children.Add(overlay);
			grid.Children.Add(loading);
			grid.Children.Add(QRScanScreenMess);
			// On Android the grid becomes the page content; elsewhere it is placed inside the XAML
			// contentView.
			if (Device.RuntimePlatform == "Android")
				Content = grid;
			else
			{
				contentView.Children.Add(grid);
				Content = contentView;
			}
		}

        private void ShowMessage(string mesage)
		{
            // ShowMessages is async void and returns at its first await, so this lock covers only
            // the work before the alert is awaited.
            lock (lockerAlertObject)
            {
                ShowMessages(mesage);
            }
        }

        private async void ShowMessages(string mesage)
        {
            if (canShowAlert)
            {
                canShowAlert = false;
                // With no accept button the alert can only return false, so canShowAlert is
                // restored once the user dismisses it; calls made while it is open skip the alert
                // but still run the reset below.
                if (!await DisplayAlert(ARResources.MESS_AR0008_Title, mesage, null, ARResources.MESS_AR0008_OK)) canShowAlert = true;
            }
            // Runs whether or not an alert was shown: hides the spinner, re-arms isScan, restarts
            // the Bluetooth scan and restores the prompt.
            loading.IsVisible = false;
            isScan = true;
            App.BluetoothAdapter.StartScanningForDevicesAsync();
            QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
        }

		protected override void OnAppearing()
		{
            Analytics.TrackEvent("Receipt Scanner");
            // Initial creates grid, zxing, overlay and loading, so it must run before the code
            // below uses them.
            if (firstTime)
			{
				Initial();
				firstTime = false;
			}

			base.OnAppearing();

			App.scanItem = null;
			// Outside iOS, OnDisappearing cleared the grid, so the views are added back here.
			if (Device.RuntimePlatform != "iOS")
			{
				Title = ARResources.MESS_AR0002_Title;
				grid.Children.Add(zxing);
				grid.Children.Add(overlay);
				grid.Children.Add(loading);
				grid.Children.Add(QRScanScreenMess);
			}

            App.SetIsMenuPage(false);
			App.BluetoothAdapter.StartScanningForDevicesAsync();
			isScan = true;
			zxing.IsScanning = true;
			page = null;

			if (!DependencyService.Get<IDevice>().HasTorch)
				overlay.ImageFlash.Source = null;


			// Resubscribed on each appearance and removed in OnDisappearing, so results are only
			// handled while the page is visible.
			MessagingCenter.Subscribe<ReceiptsListPageItem>(this, "ScanQRCodeSuccess", (obj) =>
			{
				lock (LockLoadSurvey)
				{
					ImageSource source = obj.ThumbImage;
					CachedImage.InvalidateCache(source, CacheType.All, true);
					// A reply must match the latest scan, this appearance must not have opened a
					// page, and no survey may be showing anywhere in the app; App.scanItem is kept
					// so lifecycle handlers can reopen it after a resume.
					if (currentCode == obj.Code && page == null && !App.IsShowSurvey)
					{
						loading.IsVisible = false;
						QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
						App.ReloadRecieptList = true;
						App.scanItem = obj;
						zxing.IsScanning = false;
						App.IsShowSurvey = true;
						page = new SurveyPage(obj);
						Navigation.PushModalAsync(page);
					}
				}
			});

			MessagingCenter.Subscribe<string>(this, "ScanQRCodeFail", (obj) =>
			{
				ShowMessage(obj);
			});



		}

		protected override bool OnBackButtonPressed()
		{

			// The back press is consumed and announced as "scanqrbackbutton" for whichever
			// subscriber handles it.
			MessagingCenter.Send<string>("", "scanqrbackbutton");
			return true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			loading.IsVisible = false;
			// Keeps stray QR results or discoveries from being handled while the page is hidden.
			isScan = false;
			App.BluetoothAdapter.StopScanningForDevicesAsync();
			if (DependencyService.Get<IDevice>().HasTorch)
			{
				overlay.ImageFlash.Source = "ic_flash";
				zxing.IsTorchOn = false;
			}

			QRScanScreenMess.Text = ARResources.MESS_AR0002_Label;
			MessagingCenter.Unsubscribe<ReceiptsListPageItem>(this, "ScanQRCodeSuccess");
			MessagingCenter.Unsubscribe<string>(this, "ScanQRCodeFail");
			zxing.IsScanning = false;
			if (Device.RuntimePlatform != "iOS")
			{
				grid.Children.Clear();
			}
		}

		void Handle_Setting_Clicked(object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new MenuPage());

		}

		private void DeviceDiscovered(object sender, DeviceEventArgs e)
        {
			// Stays true unless a verification request is sent; then scanning resumes only through
			// a later ShowMessage or appearance.
			bool restartScan = true;
			if (isScan)
            {
				isScan = false;
				// Only names beginning with "SM" are considered; the length check keeps
				// Substring(0, 2) from throwing on a one-character name.
				if (e.Device.Name != null && e.Device.Name.Length > 1 && e.Device.Name.Substring(0, 2).Equals("SM"))
                {
					// The connect is not awaited; the disconnect runs as its continuation.
					App.BluetoothAdapter.ConnectToDeviceAsync(e.Device).ContinueWith(_ => App.BluetoothAdapter.DisconnectDeviceAsync(e.Device));
					// Accepts Rssi in [threshold, 0): with -50, values -50 through -1 pass, while
					// -51 and 0 do not.
					if (e.Device.Rssi >= threshold && e.Device.Rssi < 0)
					{
						App.Vibrate.Vibration(TimeSpan.FromMilliseconds(500));
						DependencyService.Get<IAudioService>().Beep();
						loading.IsVisible = true;
                        if (CrossConnectivity.Current.IsConnected)
                        {
							lock (lockCurrentCode)
							{
								currentCode = e.Device.Name;
								isScan = false;
								MessagingCenter.Send<string>(currentCode, "VerifyBeacon");
							}
							restartScan = false;
						}
                        else
                        {
							ShowMessage(ARResources.MESS_AR0008_NoInternet);
						}
					}
                    else
                    {
						// The scan is stopped here and then restarted at once by the restartScan
						// block below.
						App.BluetoothAdapter.StopScanningForDevicesAsync();
                    }

				}
                if (restartScan)
                {
					isScan = true;
					App.BluetoothAdapter.StartScanningForDevicesAsync();
				}
				
			}
		}
	}
}
