/*
 * Edits one receipt's two tags through a pair of switches that start from the item's current
 * flags, and writes nothing until Done. The constructor builds a custom header (Cancel, title,
 * Done) and one TagRow per tag. Done turns the switch states into tag JSON and stores it on the
 * receipt row from QRCodeBusiness when that row exists. It then copies the flags onto the list
 * item and notifies the opener before popping the modal.
 */
using System;
using Newtonsoft.Json;
using SolvoRix.Business;
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.View
{
    /// <summary>
    /// Modal page that switches a receipt's Business and Personal tags. Done keeps the tag JSON in
    /// the receipt row, sets the item's tags and sends "UpdateListTags" with the page that opened
    /// it (ReceiptInfoPage or SurveyPage); Cancel only closes.
    /// </summary>
    public class EditTagPage : ContentPage
    {
        /// <summary>
        /// The list item is the caller's own instance, so the flags set in Done_Clicked are the
        /// ones the opener reads when it redraws.
        /// </summary>
        readonly ReceiptsListPageItem _receiptItem;
        /// <summary>
        /// When both opener pages are given, only _receiptInfoPage is notified; when neither is
        /// given, Done sends no message.
        /// </summary>
        readonly ReceiptInfoPage _receiptInfoPage;
        readonly SurveyPage _surveyPage;
        readonly Switch switchBusiness;
        readonly Switch switchPersonal;

        public EditTagPage(ReceiptsListPageItem itemReceipt, ReceiptInfoPage receiptInfoPage, SurveyPage surveyPage)
        {
            _receiptItem = itemReceipt;
            _receiptInfoPage = receiptInfoPage;
            _surveyPage = surveyPage;
            Title = ARResources.ARSC011_Button_SelectTags;
            // Top padding of the device's StatusBarHeight moves the custom header down by that
            // amount.
            Padding = new Thickness(0, DependencyService.Get<IDevice>().StatusBarHeight, 0, 0);

            // Because the switches start from IsSelected, Cancel, or Done with nothing toggled,
            // leaves the flags as they were.
            switchBusiness = new Switch { IsToggled = _receiptItem.TagBusiness.IsSelected, StyleId = "switchBusiness" };
            switchPersonal = new Switch { IsToggled = _receiptItem.TagPersonal.IsSelected, StyleId = "switchPersonal" };

            var btnCancel = new Button { Text = ARResources.ARSC007_Button_Cancel, StyleId = "btnCancel", TextColor = Color.White, BackgroundColor = Color.Transparent };
            btnCancel.Clicked += (sender, e) => Navigation.PopModalAsync();
            var btnDone = new Button { Text = ARResources.ARSC007_Button_Done, StyleId = "btnDone", TextColor = Color.White, BackgroundColor = Color.Transparent };
            btnDone.Clicked += Done_Clicked;

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex(Constant.ColorHex.NAVIGATION_BAR_COLOR),
                HeightRequest = 44,
                Children =
                {
                    btnCancel,
                    new Label
                    {
                        Text = ARResources.ARSC011_Button_SelectTags,
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    btnDone
                }
            };

            Content = new StackLayout
            {
                Children =
                {
                    header,
                    TagRow(ARResources.MESS_AR0005_Business, switchBusiness),
                    TagRow(ARResources.MESS_AR0005_Personal, switchPersonal)
                }
            };
        }

        /// <summary>
        /// A row with the tag's name and its switch; tapping the name also flips the switch.
        /// </summary>
        static Xamarin.Forms.View TagRow(string text, Switch tagSwitch)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 17,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var tap = new TapGestureRecognizer();
            // The label tap flips the same Switch the row shows, so either way of toggling ends in
            // the IsToggled value that Done reads.
            tap.Tapped += (sender, e) => tagSwitch.IsToggled = !tagSwitch.IsToggled;
            label.GestureRecognizers.Add(tap);
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0, 15, 0),
                HeightRequest = 44,
                Children = { label, tagSwitch }
            };
        }

        void Done_Clicked(object sender, EventArgs e)
        {
            bool business = switchBusiness.IsToggled;
            bool personal = switchPersonal.IsToggled;
            // With Business on and Personal off, this serializes to an indented object whose tags
            // array holds {key: Constant.Name.BUSINESS, value: true} then {key:
            // Constant.Name.PERSONAL, value: false}; the names of the anonymous members become the
            // JSON keys.
            string tag = JsonConvert.SerializeObject(new
            {
                tags = new[]
                {
                    new { key = Constant.Name.BUSINESS, value = business },
                    new { key = Constant.Name.PERSONAL, value = personal }
                }
            }, Formatting.Indented);

            var qrBusiness = new QRCodeBusiness();
            // The receipt row is fetched again by ReceiptId; when none is found the JSON is
            // dropped, but the item flags and the message below still go out.
            var receipt = qrBusiness.GetReceiptsData(_receiptItem.ReceiptId);
            if (receipt != null)
            {
                receipt.Tag = tag;
                qrBusiness.UpdateReceipts(receipt);
            }

            // These are set before the message, so the opener's redraw reads the new flags.
            _receiptItem.TagBusiness.IsSelected = business;
            _receiptItem.TagPersonal.IsSelected = personal;

            if (_receiptInfoPage != null)
            {
                MessagingCenter.Send(_receiptInfoPage, "UpdateListTags");
            }
            else if (_surveyPage != null)
            {
                MessagingCenter.Send(_surveyPage, "UpdateListTags");
            }
            // Not awaited, so Done returns before the modal has gone.
            Navigation.PopModalAsync();
        }
    }
}
