/*
 * Lets the user choose which of two screens the app opens on. The constructor builds the two
 * options from an inline JSON array. It marks the option whose index equals the value read through
 * IFileHelper and binds the collection to the list view. Selecting a row unmarks every option,
 * marks the chosen one, and writes its index to both App.ScreenInitIndex and IFileHelper.
 * ScreenInitItemModel raises a change notification from IsFirstStart so the rows redraw.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using SolvoRix.Model;
using SolvoRix.Resx;
using Newtonsoft.Json;
using SolvoRix.Utils;
using Microsoft.AppCenter.Analytics;

namespace SolvoRix.View
{
    public partial class SettingInitScreenPage : ContentPage
    {
        public ObservableCollection<ScreenInitItemModel> ListScreen;

        public SettingInitScreenPage()
        {
            InitializeComponent();
            Title = ARResources.ARSC008_Setting_Init_Screen;
#region screen data
            // The "index" values are read into Constant.ScreenIndex, and the JSON attributes on
            // the model's private fields map these keys.
            string stringModule = "[{\"screen_name\": \"Receipt List Screen\", \"is_first_start\": false, \"index\":0},{\"screen_name\": \"Scan Receipt Screen\",\"is_first_start\":false, \"index\":1}]";

            var screens = JsonConvert.DeserializeObject<System.Collections.Generic.List<ScreenInitItemModel>>(stringModule);
            ListScreen = new ObservableCollection<ScreenInitItemModel>(screens);
            var screenIndex = DependencyService.Get<IFileHelper>().GetInitScreen();
            foreach (ScreenInitItemModel itemScreen in ListScreen)
            {
                // If the stored index matches neither option, no row starts marked.
                if (itemScreen.InDex.Equals(screenIndex))
                {
                    itemScreen.IsFirstStart = true;
                }
            }
#endregion

            ListScreenView.ItemsSource = ListScreen;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, which
            // this check ignores.
            if (e.SelectedItem == null)
            {
                return;
            }
        
            foreach (ScreenInitItemModel itemScreen in ListScreen)
            {
                itemScreen.IsFirstStart = false;
            }
 
            var ItemScreen = e.SelectedItem as ScreenInitItemModel;
            ItemScreen.IsFirstStart = true;
            ((ListView)sender).SelectedItem = null;
            OnPropertyChanged("Handle_ItemSelected");
            App.ScreenInitIndex = ItemScreen.InDex;
			// The choice is written both to App and to storage, so it applies now and can be read
			// back by GetInitScreen on a later visit.
			DependencyService.Get<IFileHelper>().SetInitScreen(ItemScreen.InDex);
        }
		protected override void OnAppearing()
		{
			Analytics.TrackEvent("Setting Init Screen");
			base.OnAppearing();
		}
    }
    public class ScreenInitItemModel : BaseViewModel
    {
        [JsonProperty(PropertyName = "screen_name")]
        private string _screenName;

        [JsonProperty(PropertyName = "is_first_start")]
        private bool _isFirstStart;

        [JsonProperty(PropertyName = "index")]
        private Constant.ScreenIndex _index;

        public string ScreenName
        {
            // The stored English name is only compared, and a localized label is returned:
            // "Receipt List Screen" gives the receipt list text, and any other name gives the scan
            // receipt text.
            get => _screenName.Equals("Receipt List Screen") ? ARResources.ARSC008_Screen_Receipt_List : ARResources.ARSC008_Screen_Scan_Receipt;

            set => _screenName = value;
        }

        public bool IsFirstStart
        {
            get => _isFirstStart;
            set
            {
                _isFirstStart = value;
                // This notification is what redraws a row's mark when the selection handler flips
                // the flags.
                OnPropertyChanged("IsFirstStart");
            }
        }

        public Constant.ScreenIndex InDex
        {
            get => _index;
            set => _index = value;
        }
    }
}
