/*
 * Platform hook exposing torch availability, status and navigation bar heights, and safe-area
 * insets.
 */
using Xamarin.Forms;
namespace SolvoRix.Utils
{
    public interface IDevice
    {
        bool HasTorch { get; }
        double StatusBarHeight { get; }
		double NavigationBarHeight { get; }
        Thickness SafeArea { get; }
    }
}
