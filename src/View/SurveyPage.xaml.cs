/*
 * Shows a receipt after scanning, with a row of four feedback images and the receipt's business
 * and personal tags. The constructor fills the page from the receipt, draws triangle borders, and
 * wires taps. Each feedback image stores a score of 1 to 4 in feedbacknum and lights only its own
 * image. Tapping the tag area opens EditTagPage modally with this page passed in, and the tags are
 * redrawn when an "UpdateListTags" message arrives. OK sends the score with the receipt id as a
 * "feedback" message, sets several App flags and closes the page.
 */
using System;
using SolvoRix.Model;
using SolvoRix.Utils;
using Xamarin.Forms;
using SolvoRix.Resx;
using Microsoft.AppCenter.Analytics;

namespace SolvoRix.View
{
    public partial class SurveyPage : ContentPage
    {
        ReceiptsListPageItem _receiptItem;
        StackLayout layoutTagBussiness;
        StackLayout layoutTagPersonal;
        int feedbacknum;
        AuthenticationBusiness AUBuss = new AuthenticationBusiness();
        /// <summary>
        /// Allows one EditTagPage push from Handle_Clicked until OnAppearing sets it back to true.
        /// </summary>
        private bool isLoadEditPage = true;
        private readonly object lockLoadEditPage = new object();

        public SurveyPage(ReceiptsListPageItem itemReceipt)
        {
            InitializeComponent();
            // The top spacer takes the status bar's height so the header starts below it.
            headerMarginTop.HeightRequest = DependencyService.Get<IDevice>().StatusBarHeight;
            int screenWidth = App.ScreenWidth;
            // Integer division plus one covers the full width: a width of 360 gives 360 / 15 + 1 =
            // 25 triangles each for the header and the footer.
            int triangleCount = screenWidth / 15 + 1;
            for (int i = 0; i < triangleCount; i++)
            {
                Image imgDown = new Image();
                Image imgUp = new Image();
                imgDown.Source = ImageSource.FromFile("ic_triangle_down.png");
                header.Children.Add(imgDown);
                imgUp.Source = ImageSource.FromFile("ic_triangle_up.png");
                footer.Children.Add(imgUp);
            }
            btnSelectTag.HeightRequest = 50;
            // The button is as wide as the measured label text at size 17 plus 20 for padding.
            btnSelectTag.MinimumWidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC011_Button_SelectTags, 17) + 20;
            btnSelectTag.WidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC011_Button_SelectTags, 17) + 20;
            _receiptItem = itemReceipt;
            lbTitleTop.Text = ARResources.MESS_AR0005_TopLable;
            lbTitleBottom.Text = ARResources.MESS_AR0005_BottomLable;
            lbReceiptName.Text = _receiptItem.RetailerName;
            btnSelectTag.Text = ARResources.ARSC011_Button_SelectTags;
            string retText = string.Format(ARResources.FORMAT_DATE, _receiptItem.LastDate);
            lbDateTime.Text = retText;
            // The cache entry for this image source is cleared first, so the picture is loaded
            // again rather than taken from a cached copy.
            FFImageLoading.Forms.CachedImage.InvalidateCache(_receiptItem.PictureImage, FFImageLoading.Cache.CacheType.All, true);
            img.Source = _receiptItem.PictureImage;
            // All four images start in their off state, and feedbacknum stays 0 until one is
            // tapped.
            img1.Source = "sv_1_off";
            img2.Source = "sv_2_off";
            img3.Source = "sv_3_off";
            img4.Source = "sv_4_off";

            var tap = new TapGestureRecognizer();
            var tapId1 = new TapGestureRecognizer();
            tapId1.Tapped += (s, e) =>
            {
                Feedback_img1_Tapped();
            };

            var tapId2 = new TapGestureRecognizer();
            tapId2.Tapped += (s, e) =>
            {
                Feedback_img2_Tapped();
            };

            var tapId3 = new TapGestureRecognizer();
            tapId3.Tapped += (s, e) =>
            {
                Feedback_img3_Tapped();
            };

            var tapId4 = new TapGestureRecognizer();
            tapId4.Tapped += (s, e) =>
            {
                Feedback_img4_Tapped();
            };

            // This tap on the tag area pushes EditTagPage directly, without the isLoadEditPage
            // check that Handle_Clicked makes.
            tap.Tapped += (s, e) =>
            {
                EditTagPage editPage = new EditTagPage(_receiptItem, null, this);
                Navigation.PushModalAsync(editPage);
            };

            viewTags.GestureRecognizers.Add(tap);
            img1.GestureRecognizers.Add(tapId1);
            img2.GestureRecognizers.Add(tapId2);
            img3.GestureRecognizers.Add(tapId3);
            img4.GestureRecognizers.Add(tapId4);

            // The business and personal chips are built once and then re-added by UpdateListTags;
            // tapping either one goes through Handle_Clicked.
            layoutTagBussiness = new StackLayout
            {
                Padding = new Thickness(4,0,4,0),
                BackgroundColor = Color.FromHex("cccccc"),
                GestureRecognizers =
            {
                new TapGestureRecognizer{Command = new Command(()=>{Handle_Clicked(null,null);} )}
            }
            };
            Label labelBussiness = new Label()
            {
                Text = ARResources.MESS_AR0005_Business,
                TextColor = Color.White,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            layoutTagBussiness.Children.Add(labelBussiness);

            layoutTagPersonal = new StackLayout
            {
                Padding = new Thickness(4, 0, 4, 0),
                BackgroundColor = Color.FromHex("cccccc"),
                GestureRecognizers =
            {
                new TapGestureRecognizer{Command = new Command(()=>{Handle_Clicked(null,null); })}
            }
            };
            Label labelPersonal = new Label()
            {
                Text = ARResources.MESS_AR0005_Personal,
                TextColor = Color.White,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            layoutTagPersonal.Children.Add(labelPersonal);

            // The tags are drawn once at start, then again each time a SurveyPage sends
            // "UpdateListTags"; the subscription is tied to this instance.
            UpdateListTags();
            MessagingCenter.Subscribe<SurveyPage>(this, "UpdateListTags", (sender) =>
            {
                UpdateListTags();
            });
        }

        void Handle_OK_Clicked(object sender, EventArgs e)
        {
            App.ReloadRecieptList = true;
            App.IsShowSurvey = false;
            App.scanItem = null;
            // The value sent is feedbacknum combined with ReceiptId, so it carries 0 if no image
            // was tapped.
            MessagingCenter.Send(feedbacknum + _receiptItem.ReceiptId, "feedback");
            // On Android the top detail page of the master-detail navigation is also popped,
            // without animation; the null-conditional calls skip this if the main page is not a
            // MasterDetailPage.
            if (Device.RuntimePlatform == Device.Android)
            {
                (Application.Current.MainPage as MasterDetailPage)?.Detail?.Navigation?.PopAsync(false);
            }
            Navigation.PopModalAsync();
        }
        protected override void OnAppearing()
         {
            Analytics.TrackEvent("Survey");
            // Coming back into view, for example after the modal tag editor closes, allows
            // Handle_Clicked to open the editor again.
            isLoadEditPage = true;
            base.OnAppearing();        
         }

        void UpdateListTags()
        {
            // The redraw is sent to the main thread, since it may also run from the message
            // callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing first keeps a chip from being added twice when a redraw repeats.
                viewTags.Children.Clear();
                if (_receiptItem.TagBusiness.IsSelected || _receiptItem.TagPersonal.IsSelected)
                {
                    viewTags.IsVisible = true;
                    btnSelectTag.IsVisible = false;
                    if (_receiptItem.TagBusiness.IsSelected)
                    {
                        viewTags.Children.Add(layoutTagBussiness);
                    }
                    if (_receiptItem.TagPersonal.IsSelected)
                    {
                        viewTags.Children.Add(layoutTagPersonal);
                    }
                }
                else
                {
                    // With neither tag selected, the select-tags button takes the tag area's
                    // place.
                    btnSelectTag.IsVisible = true;
                    viewTags.IsVisible = false;
                }
            });
        }

        void Handle_Clicked(object sender, EventArgs e)
        {
            // The lock and flag together let rapid repeated taps push only one EditTagPage.
            lock (lockLoadEditPage)
            {
                if (isLoadEditPage)
                {
                    isLoadEditPage = false;
                    EditTagPage editPage = new EditTagPage(_receiptItem, null, this);
                    Navigation.PushModalAsync(editPage);
                }  
            }
        }

        void Feedback_img1_Tapped()
        {
            // Each of the four handlers sets its own score and turns on only its own image, so at
            // most one image is on at a time.
            feedbacknum = 1;
            img1.Source = "sv_1_on";
            img2.Source = "sv_2_off";
            img3.Source = "sv_3_off";
            img4.Source = "sv_4_off";
        }
        void Feedback_img2_Tapped()
        {
            feedbacknum = 2;
            img1.Source = "sv_1_off";
            img2.Source = "sv_2_on";
            img3.Source = "sv_3_off";
            img4.Source = "sv_4_off";
        }
        void Feedback_img3_Tapped()
        {
            feedbacknum = 3;
            img1.Source = "sv_1_off";
            img2.Source = "sv_2_off";
            img3.Source = "sv_3_on";
            img4.Source = "sv_4_off";
        }
        void Feedback_img4_Tapped()
        {
            feedbacknum = 4; 
            img1.Source = "sv_1_off";
            img2.Source = "sv_2_off";
            img3.Source = "sv_3_off";
            img4.Source = "sv_4_on";
        }
    }
}
