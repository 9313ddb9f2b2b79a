/*
 * Shows one receipt's retailer, date, thumbnail and tag chips, and opens EditTagPage to change the
 * tags. The constructor fills the XAML controls from the list item, builds one tappable chip per
 * tag, draws them with UpdateListTags and subscribes to the "UpdateListTags" message. The chip
 * taps and Handle_Clicked both open EditTagPage behind the isLoadEditPage guard, and OnAppearing
 * resets that guard.
 */
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.View
{
    public partial class ReceiptInfoPage : ContentPage
    {
        ReceiptsListPageItem _receiptItem;
        StackLayout layoutTagBussiness;
        StackLayout layoutTagPersonal;

        /// <summary>
        /// True while a tap may open EditTagPage; the first tap clears it so a burst of taps pushes
        /// only one modal, and OnAppearing sets it again.
        /// </summary>
        bool isLoadEditPage = true;
        private readonly object lockLoadEditPage = new object();
        public ReceiptInfoPage(ReceiptsListPageItem itemReceipt)
        {
            InitializeComponent();

            headerMarginTop.HeightRequest = DependencyService.Get<IDevice>().StatusBarHeight;
            // The triangle count is width / 15 + 1: a screen width of 375 gives 26 down-triangles
            // in the header and 26 up-triangles in the footer.
            var width = App.ScreenWidth;
            var totalBoxes = width / 15 + 1;
            for (int i = 0; i < totalBoxes; i++)
            {
                var imgDown = new Image();
                var imgUp = new Image();
                imgDown.Source = ImageSource.FromFile("ic_triangle_down.png");
                header.Children.Add(imgDown);
                imgUp.Source = ImageSource.FromFile("ic_triangle_up.png");
                footer.Children.Add(imgUp);
            }

            btnSelectTag.HeightRequest = 50;
            // Both width requests take the measured width of the button text at font size 17, plus
            // 20.
            btnSelectTag.MinimumWidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC011_Button_SelectTags, 17) + 20;
            btnSelectTag.WidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC011_Button_SelectTags, 17) + 20;
            _receiptItem = itemReceipt;
            lbReceiptName.Text = _receiptItem.RetailerName;
            var date = string.Format(ARResources.FORMAT_DATE, _receiptItem.LastDate);
            lbDateTime.Text = date;

            img.Source = _receiptItem.ThumbImage;

            // Each chip is built once and reused; UpdateListTags only removes and re-adds these
            // instances, so a chip's text stays the LocalizeName read here.
            layoutTagBussiness = new StackLayout()
            {
                Padding = new Thickness(4, 0, 4, 0),
                BackgroundColor = Color.FromHex("cccccc"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer {
                       // The command passes nulls, which Handle_Edit_Tag_Tapped does not read, so
                       // a chip tap goes through the same guard as Handle_Clicked.
                       Command = new Command(() =>
                            Handle_Edit_Tag_Tapped(null, null))
                }
                }
            };

            var layoutTagBussinessText = new Label()
            {
                Text = _receiptItem.TagBusiness.LocalizeName,
                TextColor = Color.White,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            layoutTagBussiness.Children.Add(layoutTagBussinessText);

            layoutTagPersonal = new StackLayout()
            {
                Padding = new Thickness(4, 0, 4, 0),
                BackgroundColor = Color.FromHex("cccccc"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer {
                       Command = new Command(() =>
                            Handle_Edit_Tag_Tapped(null, null))
                }
                }
            };

            var layoutTagPersonalText = new Label()
            {
                Text = _receiptItem.TagPersonal.LocalizeName,
                TextColor = Color.White,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            layoutTagPersonal.Children.Add(layoutTagPersonalText);

            UpdateListTags();

            // A null source accepts the message from any ReceiptInfoPage sender, including the one
            // EditTagPage sends with this page after Done.
            MessagingCenter.Subscribe<ReceiptInfoPage>(this, "UpdateListTags", (sender) =>
            {
                UpdateListTags();
            }, null);
        }

        void Handle_OK_Clicked(object sender, System.EventArgs e)
        {
            App.ReloadRecieptList = true;
            Navigation.PopModalAsync(true);
        }

        void Handle_Edit_Tag_Tapped(object sender, System.EventArgs e)
        {
            // The check and the clear run together under the lock, so two quick taps cannot both
            // see true.
            lock (lockLoadEditPage)
            {
                if (isLoadEditPage)
                {
                    isLoadEditPage = false;
                    // This page is passed as the opener and SurveyPage as null, so Done in
                    // EditTagPage messages this page.
                    var page = new EditTagPage(_receiptItem, this, null);
                    Navigation.PushModalAsync(page);
                }
            }
        }

        protected override void OnAppearing()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Receipt Info");
            // Closing EditTagPage shows this page again, which resets the guard so the tags can be
            // edited once more.
            isLoadEditPage = true;
            base.OnAppearing();
        }

        private void UpdateListTags()
        {
            // Marshalled to the main thread because it changes views and also runs from the
            // message callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                viewTags.Children.Clear();
                // With either flag set, the chips replace btnSelectTag, Business before Personal;
                // with neither, only the button shows. For example, Business off and Personal on
                // leaves viewTags holding just the personal chip.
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
                    btnSelectTag.IsVisible = true;
                    viewTags.IsVisible = false;
                }
            });
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            lock (lockLoadEditPage)
            {
                if (isLoadEditPage)
                {
                    isLoadEditPage = false;
                    var page = new EditTagPage(_receiptItem, this, null);
                    Navigation.PushModalAsync(page);
                }
            }
        }
    }
}
