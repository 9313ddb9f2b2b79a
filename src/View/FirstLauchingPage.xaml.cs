/*
 * Shows a six-page welcome carousel whose indicator and continue button follow the bindable
 * Position property. The first appearance builds the pages and wires the tap handler, and each
 * later appearance only logs an analytics event. Tapping continue moves Position forward one page.
 * On the last page it either makes the main page the new root or pops back, depending on whether
 * the guide is alone on the navigation stack.
 */
using System;
using System.Collections.Generic;
using SolvoRix.Business;
using SolvoRix.Resx;
using SolvoRix.Service;
using SolvoRix.Utils;
using SolvoRix.ViewModel;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.View
{
    public partial class FirstLauchingPage : ContentPage
    {
        public List<PageItem> listPages;
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(
                "Position",
                typeof(int),
                typeof(FirstLauchingPage), 0, BindingMode.TwoWay, null, null, PositionChanging, null);

        /// <summary>
        /// Starts true and is cleared at the end of Initial, so the pages and the tap recognizer
        /// are set up only once, however often the page reappears.
        /// </summary>
        private bool First = true;
        public FirstLauchingPage()
        {
            InitializeComponent();
            Thickness safe = DependencyService.Get<IDevice>().SafeArea;
            // On devices with a bottom safe-area inset, negative bottom padding stretches the
            // content into that inset, and the continue image's layout Y is set to 0.9.
            if (safe.Bottom >= double.Epsilon)
            {
                Padding = new Thickness(0, 0, 0, -safe.Bottom);
                var NextBounds = AbsoluteLayout.GetLayoutBounds(NextImage);
                NextBounds.Y = 0.9;
                AbsoluteLayout.SetLayoutBounds(NextImage, NextBounds);
            }
        }

        public void Initial()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            App.SetIsMenuPage(false);
            TapGestureRecognizer Tgr_next = new TapGestureRecognizer();
            Tgr_next.Tapped += Handle_Clicked;
            NextImage.Source = "btn_continue.png";
            NextImage.GestureRecognizers.Add(Tgr_next);
            listPages = new List<PageItem>()
            {
                new PageItem(){Name="No.1", Img = ARResources.SCREEN_01} ,
                new PageItem(){Name="No.2", Img = ARResources.SCREEN_02} ,
                new PageItem(){Name="No.3", Img = ARResources.SCREEN_03} ,
                new PageItem(){Name="No.4", Img = ARResources.SCREEN_04} ,
                new PageItem(){Name="No.5", Img = ARResources.SCREEN_05} ,
                new PageItem(){Name="No.6", Img = ARResources.SCREEN_06}
             };
            PagedCarouselView.ItemsSource = listPages;
            // The carousel's bindings resolve against this page's own properties.
            PagedCarouselView.BindingContext = this;
            myIndicator.ItemsSource = listPages;
            // The indicator takes no input; its position is set only from PositionChanging.
            myIndicator.IsEnabled = false;
            First = false;
        }
        public class PageItem
        {
            public string Img { get; set; }
            public string Name { get; set; }
        }
        #region position
        /// <summary>
        /// Registered as the property-changing callback, so it runs before the new value is stored.
        /// Index 5 is the last of the six pages (0 to 5). Going from 5 to 4 restores the continue
        /// image, and arriving at 5 shows the lets-go image.
        /// </summary>
        private static void PositionChanging(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is FirstLauchingPage guide)
            {
                guide.myIndicator.Position = Convert.ToInt32(newValue);
                if (int.Parse(newValue.ToString()) != 5 && int.Parse(oldValue.ToString()) == 5)
                {
                    guide.NextImage.Source = "btn_continue.png";
                }
                else if (int.Parse(newValue.ToString()) == 5)
                {
                    guide.NextImage.Source = "btn_letsgo.png";
                }
            }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {

            // On pages 0 to 4, incrementing Position goes through the setter and the changing
            // callback, so the carousel and indicator move to the next page.
            if (Position != 5)
            {
                PositionChanging(PagedCarouselView, Position, Position++);
            }
            else
            {
                //first Launching
                if (this.Navigation.NavigationStack.Count == 1)
                {
                    if (DependencyService.Get<IFileHelper>().IsFirstLauchingApp())
                    {
                        AddExampleReceiptIfFirstLaunch();
                    }
                    // The first-launch flag is set after the sample receipt check, so a later root
                    // launch of the guide won't add another sample.
                    DependencyService.Get<IFileHelper>().SetFirstLauching();
                    App.ChangeRoot(new SolvoRixPage());
                }
                else
                {
                    Navigation.PopAsync(true);
                }
            }
        }
        #endregion


        protected override void OnAppearing()
        {
            if (First)
            {
                Analytics.TrackEvent("First Lauching Guide");
                Initial();
            }
            else
            {
                Analytics.TrackEvent("Guide");
            }
            base.OnAppearing();
        }

        private void AddExampleReceiptIfFirstLaunch()
        {
            TransferDataBusiness transferDataBusiness = new TransferDataBusiness();
            // If CheckDataTransfer returns true, no sample receipt is added.
            if (transferDataBusiness.CheckDataTransfer())
            {
                return;
            }
            String rawQrcCode = "867130325456";
            QRCodedDecoder qrcDecode = new QRCodedDecoder(rawQrcCode, "INITIAL", "INITIAL");


            // Custom format ':' is the culture's time separator, so the Replace turns '.'
            // separators back into colons.
            Receipts receipts = new Receipts()
            {
                RetailerId = qrcDecode.RetailerId,
                ReceiptId = qrcDecode.ReceiptId,
                DeviceId = qrcDecode.DeviceId,
                Url = "https://receipts-storage.example/retailers/867130325456/receipts/img/devices/879725267435/48ca717e577b465ac89e9bdd765a7c30e1aaeaab.png",
                BackUrl = "https://receipts-storage.example/retailers/867130325456/backs/back_218c80bef78e3e4bc7be1df9feda5f99c82fe5bc.png",
                Uploaded = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss").Replace(".", ":"),
            };

            Retailers retailers = new Retailers()
            {
                RetailerId = qrcDecode.RetailerId,
                Name = "Welcome to SolvoRix",
                PictureUrl = "https://receipts-storage.example/retailers/867130325456/pictures/512x512.png",
                ThumbnailUrl = "https://receipts-storage.example/retailers/867130325456/pictures/200x200.png",
                EngagementUrl = "https://social.example/receipts-app"
            };
            // Stores the sample receipt and its retailer under the ids decoded above.
            ARDownloadService.SaveData(qrcDecode, receipts, retailers, "");
        }
    }
}
