/*
 * Builds the root page from XAML, then adjusts its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.View
{
    public partial class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            InitializeComponent();

            // Assigned after InitializeComponent, so it overrides any value set in XAML.
            MasterBehavior = MasterBehavior.SplitOnLandscape;
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
