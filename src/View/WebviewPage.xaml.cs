/*
 * Opens a URL in a WebView and shows a centered loading indicator until a navigation finishes with
 * any result other than Cancel. Page views are logged with the page title and the URL.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace SolvoRix.View
{
    public partial class WebviewPage : ContentPage
    {
        public string Url { get; set; }
        public WebviewPage(string url)
        {
            InitializeComponent();
            Url = url;
            double ScreenHeight = App.ScreenHeight;
            double ScreenWidth = App.ScreenWidth;
            Browser.HeightRequest = ScreenHeight;
            // The browser is given half of App.ScreenWidth and the full App.ScreenHeight.
            Browser.WidthRequest = ScreenWidth/2;
            // Center the loading indicator in the AbsoluteLayout.
            AbsoluteLayout.SetLayoutFlags(LoadingWebview,AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(LoadingWebview, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            pageLayout.Children.Add(LoadingWebview);
            LoadWebviewPage();
            // The Navigated handler is attached after LoadWebviewPage sets Source, so the
            // indicator hides on the next completed navigation.
            Browser.Navigated += Browser_Navigated;
        }
        public void LoadWebviewPage()
        {
            LoadingWebview.IsVisible = true;
            LoadingWebview.IsEnabled = true;
            Browser.Source = Url;
            // After the new source is set, GoBack is also called whenever the browser has history.
            if (Browser.CanGoBack)
            {
                Browser.GoBack();
            }
        }
		protected override void OnAppearing() 
		{
			Analytics.TrackEvent("Web", new System.Collections.Generic.Dictionary<string, string> {
			   { "Title", Title },
			   { "Url", Url }});
			base.OnAppearing();
		}
        void Browser_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // A cancelled navigation leaves the indicator visible and running.
            if(e.Result != WebNavigationResult.Cancel)
            {
                LoadingWebview.IsRunning = false;
                LoadingWebview.IsVisible = false;
            }
        }
    }
}
