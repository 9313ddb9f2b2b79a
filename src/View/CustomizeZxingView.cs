using System;
using Xamarin.Forms;

namespace SolvoRix.View
{
    /// <summary>
    /// The scanner's overlay: the flash button in the top right corner. Tapping it raises
    /// FlashButtonClicked; the scan page decides what the flash does and which image it shows.
    /// </summary>
    public class CustomizeZxingView : Grid
    {
        public event EventHandler FlashButtonClicked;

        public Image ImageFlash { get; }

        public CustomizeZxingView()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            ImageFlash = new Image
            {
                Source = "ic_flash",
                StyleId = nameof(ImageFlash),
                WidthRequest = 44,
                HeightRequest = 44,
                Margin = new Thickness(0, 10, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => FlashButtonClicked?.Invoke(this, EventArgs.Empty);
            ImageFlash.GestureRecognizers.Add(tap);
            Children.Add(ImageFlash);
        }
    }
}
