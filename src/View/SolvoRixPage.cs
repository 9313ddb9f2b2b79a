using System.Linq;
using SolvoRix.Business;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.View
{
    /// <summary>
    /// The main page: tabs for the receipt list and the messages, and on iOS (where those pages
    /// hide their scan button) the scanner between them, in the order of Constant.ScreenIndex.
    /// The tab of App.ScreenInitIndex opens first.
    /// </summary>
    public class SolvoRixPage : TabbedPage
    {
        readonly ReceiptsListPage receiptsListPage;
        readonly QRCodeScanPage scanPage;
        readonly MessageListPage messageListPage;

        public SolvoRixPage()
        {
            receiptsListPage = new ReceiptsListPage
            {
                Title = ARResources.ARSC002_Title,
                IconImageSource = Constant.ImageName.RECEIPTSLISTENABLE
            };
            Children.Add(receiptsListPage);

            if (Device.RuntimePlatform == Device.iOS)
            {
                scanPage = new QRCodeScanPage
                {
                    Title = ARResources.MESS_AR0002_Title,
                    IconImageSource = Constant.ImageName.SCANRECEIPTSENABLE
                };
                Children.Add(scanPage);
            }

            messageListPage = new MessageListPage
            {
                Title = ARResources.ARSC007_Message_Title,
                IconImageSource = Constant.ImageName.MESSAGESENABLE
            };
            Children.Add(messageListPage);

            if (App.ScreenInitIndex == Constant.ScreenIndex.SCREEN_LIST_MESSAGE_INDEX)
            {
                CurrentPage = messageListPage;
            }
            else if (App.ScreenInitIndex == Constant.ScreenIndex.SCREEN_SCAN_RECEIPT_INDEX && scanPage != null)
            {
                CurrentPage = scanPage;
            }

            // The unread count goes on the messages tab.
            MessagingCenter.Subscribe<string>(this, Constant.ARMessagingCenter.UNREADEMESSAGE, (obj) =>
            {
                int count = new QRCodeBusiness().CountIsNew();
                messageListPage.Title = count > 0
                    ? string.Format("{0} ({1})", ARResources.ARSC007_Message_Title, count)
                    : ARResources.ARSC007_Message_Title;
            });

            // The scanner's back button closes it: popped on Android, back to the list on iOS.
            MessagingCenter.Subscribe<string>(this, Constant.ARMessagingCenter.SCANQRBACKBUTTON, (obj) =>
            {
                if (Navigation.NavigationStack.LastOrDefault() is QRCodeScanPage)
                {
                    Navigation.PopAsync();
                }
                else if (CurrentPage == scanPage && scanPage != null)
                {
                    CurrentPage = receiptsListPage;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.SetIsMenuPage(true);
        }
    }
}
