/*
 * Logs a usage event and updates shared app state whenever the settings page appears.
 */
using SolvoRix.ViewModel;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.View
{
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Analytics.TrackEvent("Setting");

            base.OnAppearing();

            // Runs on every appearance, not only on first construction.
            App.SetIsMenuPage(false);
        }

    }
}
