/*
 * Lets the user switch date, tag and retailer filters on or off, and on Done writes the active
 * choices into a FilterModel supplied by the caller. Each filter's remove button stores whether
 * that filter is on: opacity exactly 1 means on and 0.3 means off. iOS and Android each have their
 * own set of these buttons, and isIOS decides which set the handlers read. Every change ends in
 * UpdateButtonDone, so Done is enabled only while at least one filter is on. The caller must
 * assign FilterModel before Done or Cancel runs.
 */
using System;
using SolvoRix.ViewModel;
using SolvoRix.Resx;
using SolvoRix.Utils;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace SolvoRix.View
{
    public partial class FilterPage : ContentPage
    {
        /// <summary>
        /// Owned by the caller. Done and Cancel change this object in place rather than returning a
        /// new one.
        /// </summary>
        private FilterModel filterModel;
        public FilterPageViewModel pageModel;
        public bool isIOS;

        public FilterPage()
        {
            InitializeComponent();

            // Computed once, and it picks the button set for most handlers. UpdateButtonDone
            // checks the platform again on its own.
            isIOS = Device.RuntimePlatform == Device.iOS;
            if (isIOS)
            {
                // On iOS the page draws its own header, so the status bar height is added to it.
                // For example, a status bar of 20 and a navigation bar of 44 give a 64-high header
                // padded 20 from the top.
                var devide = DependencyService.Get<IDevice>();
                var height = devide.StatusBarHeight;
                headerAbsoluteLayout.Padding = new Thickness(0, height, 0, 0);
                header.HeightRequest = devide.NavigationBarHeight + height;
                NavigationPage.SetHasNavigationBar(this, false);
            }
            
            pageModel = new FilterPageViewModel();
            BindingContext = pageModel;

            ListView_Tags.ItemsSource = pageModel.ListTagsModel;
            ListView_Retailer.ItemsSource = pageModel.ListRetailerModel;

            // Both header buttons are sized to the width of their localized label text, so
            // translated labels are not clipped.
            LeftButton.WidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC007_Button_Cancel, 17);
            LeftButton.HeightRequest = 40;
            RightButton.WidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC007_Button_Done, 17);
            RightButton.HeightRequest = 40;

            // Raised by the view model when the date changes. Only the current platform's date
            // button is switched on here.
            MessagingCenter.Subscribe<FilterPageViewModel>(this, "DateChanged", (sender) =>
            {
                if (isIOS)
                {
                    btn_remove_date_filter.Opacity = 1;
                }
                else
                {
                    btn_remove_date_filter_android.Opacity = 1;
                }

                UpdateButtonDone();
            });

            // A date picker click sets the date filter from DateFilter itself: DateTime.MinValue
            // means no date is chosen, so the filter shows as off. Unlike DateChanged, both
            // platforms' buttons are updated.
            MessagingCenter.Subscribe<String>(this, "DatePickerClick", (sender) =>
            {
                if (pageModel.DateFilter.Equals(DateTime.MinValue))
                {
                    btn_remove_date_filter.Opacity = 0.3;
                    btn_remove_date_filter_android.Opacity = 0.3;
                }
                else
                {
                    btn_remove_date_filter.Opacity = 1;
                    btn_remove_date_filter_android.Opacity = 1;
                }

                UpdateButtonDone();
            });
        }

        public ObservableCollection<DateTime> Greetings { get; set; }

        /// <summary>
        /// Must be set by whoever opens the page before any button is pressed, since every write
        /// below goes through it.
        /// </summary>
        public FilterModel FilterModel { get => filterModel; set => filterModel = value; }

        /// <summary>
        /// Done is enabled if any of the three filters is on. For example, tag 0.3, date 1 and
        /// retailer 0.3 enable it, while all three at 0.3 disable it. The exact Equals(1.0) test
        /// works because the page only ever sets opacity to 1 or 0.3.
        /// </summary>
        public void UpdateButtonDone()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (btn_remove_tag_filter.Opacity.Equals(1.0) || btn_remove_date_filter.Opacity.Equals(1.0) || btn_remove_retailer_filter.Opacity.Equals(1.0))
                {
                    RightButton.IsEnabled = true;
                }
                else
                {
                    RightButton.IsEnabled = false;
                }
            }
            else
            {
                if (btn_remove_tag_filter_android.Opacity.Equals(1.0) || btn_remove_date_filter_android.Opacity.Equals(1.0) || btn_remove_retailer_filter_android.Opacity.Equals(1.0))
                {
                    RightButton.IsEnabled = true;
                }
                else
                {
                    RightButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Stamps the current time as the date filter, overwriting any earlier value.
        /// </summary>
        public void UpdateDateFilterModel()
        {
            filterModel.DateFilter = DateTime.Now;
        }

        /// <summary>
        /// Clears the selected tags when the tag filter is off. Only the iOS tag button is checked
        /// here.
        /// </summary>
        public void UpdateSelectedTagModel()
        {
            if (!btn_remove_tag_filter.Opacity.Equals(1.0))
            {
                filterModel.SeletedTags.Clear();
            }
        }

        /// <summary>
        /// Resets every filter to its empty state, with DateTime.MinValue meaning no date, and
        /// closes without sending the "Filter" message.
        /// </summary>
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            filterModel.DateFilter = DateTime.MinValue;
            filterModel.SeletedTags.Clear();
            filterModel.SeletedRetailers.Clear();

            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Copies only the filters that are on. A filter switched off leaves the matching field of
        /// filterModel untouched. Tag and retailer names are added to the existing lists, which are
        /// not cleared first.
        /// </summary>
        private void Done_Clicked(object sender, EventArgs e)
        {
            if (isIOS)
            {
                if (btn_remove_date_filter.Opacity.Equals(1.0))
                {
                    filterModel.DateFilter = pageModel.DateFilter;
                }

                if (btn_remove_tag_filter.Opacity.Equals(1.0))
                {
                    foreach (var tag in pageModel.ListTagsModel)
                    {
                        if (tag.IsSelected)
                        {
                            filterModel.SeletedTags.Add(tag.Name);
                        }
                    }
                }

                if (btn_remove_retailer_filter.Opacity.Equals(1.0))
                {
                    foreach (var retailer in pageModel.ListRetailerModel)
                    {
                        if (retailer.IsSelected)
                        {
                            filterModel.SeletedRetailers.Add(retailer.Name);
                        }
                    }
                }
            }
            else
            {
                if (btn_remove_date_filter_android.Opacity.Equals(1.0))
                {
                    filterModel.DateFilter = pageModel.DateFilter;
                }

                if (btn_remove_tag_filter_android.Opacity.Equals(1.0))
                {
                    foreach (var tag in pageModel.ListTagsModel)
                    {
                        if (tag.IsSelected)
                        {
                            filterModel.SeletedTags.Add(tag.Name);
                        }
                    }
                }

                if (btn_remove_retailer_filter_android.Opacity.Equals(1.0))
                {
                    foreach (var retailer in pageModel.ListRetailerModel)
                    {
                        if (retailer.IsSelected)
                        {
                            filterModel.SeletedRetailers.Add(retailer.Name);
                        }
                    }
                }
            }

            // Sent before the page closes so listeners can re-filter with the updated filterModel.
            MessagingCenter.Send<String>("", "Filter");
            Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            // Each time the page appears, a "Filter" event is recorded with App Center Analytics
            // before base handling.
            Analytics.TrackEvent("Filter");
            base.OnAppearing();
            App.SetIsMenuPage(false);
        }

        /// <summary>
        /// The date filter is the only one this button toggles both ways. The view model's chosen
        /// date is kept, so turning it back on restores that date.
        /// </summary>
        private void Remove_Date_Filter_Handle_Clicked(object sender, EventArgs e)
        {
            if (isIOS)
            {
                if (btn_remove_date_filter.Opacity.Equals(1.0))
                {
                    btn_remove_date_filter.Opacity = 0.3;
                }
                else
                {
                    btn_remove_date_filter.Opacity = 1;
                }
            }
            else
            {
                if (btn_remove_date_filter_android.Opacity.Equals(1.0))
                {
                    btn_remove_date_filter_android.Opacity = 0.3;
                }
                else
                {
                    btn_remove_date_filter_android.Opacity = 1;
                }
            }
            UpdateButtonDone();
        }

        /// <summary>
        /// Only switches the tag filter off. When it is already off this does nothing, because tags
        /// turn on only through selection in the list. Every tag's text is reset to black, and the
        /// command is run on each selected tag.
        /// </summary>
        private void Remove_Tag_Filter_Handle_Clicked(object sender, EventArgs e)
        {
            if (isIOS)
            {
                if (btn_remove_tag_filter.Opacity.Equals(1.0))
                {
                    btn_remove_tag_filter.Opacity = 0.3;
                    foreach (var model in pageModel.ListTagsModel)
                    {
                        model.TextColor = Color.Black;
                        if (model.IsSelected)
                        {
                            model.ExpandContractAccordion.Execute(null);
                        }
                    }

                    UpdateButtonDone();
                }
            }
            else
            {
                if (btn_remove_tag_filter_android.Opacity.Equals(1.0))
                {
                    btn_remove_tag_filter_android.Opacity = 0.3;
                    foreach (var model in pageModel.ListTagsModel)
                    {
                        model.TextColor = Color.Black;
                        if (model.IsSelected)
                        {
                            model.ExpandContractAccordion.Execute(null);
                        }
                    }

                    UpdateButtonDone();
                }
            }
        }

        /// <summary>
        /// Only switches the retailer filter off, running the command on each selected retailer.
        /// UpdateButtonDone runs once per retailer, and the last call decides the result.
        /// </summary>
        private void Remove_Retailer_Filter_Handle_Clicked(object sender, EventArgs e)
        {
            if (isIOS)
            {
                if (btn_remove_retailer_filter.Opacity.Equals(1.0))
                {
                    btn_remove_retailer_filter.Opacity = 0.3;
                    foreach (var model in pageModel.ListRetailerModel)
                    {
                        if (model.IsSelected)
                        {
                            model.ExpandContractAccordion.Execute(null);
                        }
                        UpdateButtonDone();
                    }
                }
            }
            else
            {
                if (btn_remove_retailer_filter_android.Opacity.Equals(1.0))
                {

                    btn_remove_retailer_filter_android.Opacity = 0.3;
                    foreach (var model in pageModel.ListRetailerModel)
                    {
                        if (model.IsSelected)
                        {
                            model.ExpandContractAccordion.Execute(null);
                        }
                        UpdateButtonDone();
                    }
                }
            }
        }

        /// <summary>
        /// A header tap runs the section node's accordion command and does not change any filter
        /// state.
        /// </summary>
        private void Date_Filter_Handle_Tapped(object sender, EventArgs e)
        {
            pageModel.DateAccordionNode.ExpandContractAccordion.Execute(null);
        }

        private void Tag_Filter_Handle_Tapped(object sender, EventArgs e)
        {
            pageModel.TagAccordionNode.ExpandContractAccordion.Execute(null);
        }

        private void Retailer_Filter_Handle_Tapped(object sender, EventArgs e)
        {
            pageModel.RetailerAccordionNode.ExpandContractAccordion.Execute(null);
        }

        /// <summary>
        /// Setting SelectedItem to null below raises this event again with a null item, and this
        /// check ends that second call.
        /// </summary>
        private void ListView_Tag_Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            var item = e.SelectedItem as FilterPageViewModel.ItemFilterModel;
            item.ExpandContractAccordion.Execute(null);
            // IsSelected is read after the command has run, and it decides the highlight colour of
            // the tag's text.
            if (item.IsSelected)
            {
                item.TextColor = Color.FromHex(Constant.ColorHex.TEXT_CELL_COLOR_BLUE);
            }
            else
            {
                item.TextColor = Color.Black;
            }
            ((ListView)sender).SelectedItem = null; //de-select
            OnPropertyChanged("ListView_Tag_Handle_ItemSelected");
            // Both platforms' tag buttons are set together. The filter is on while any tag is
            // selected, so clearing the last selection turns it off.
            if (pageModel.ListTagsModel.Any(model => model.IsSelected))
            {
                btn_remove_tag_filter.Opacity = 1;
                btn_remove_tag_filter_android.Opacity = 1;
            }
            else
            {
                btn_remove_tag_filter.Opacity = 0.3;
                btn_remove_tag_filter_android.Opacity = 0.3;
            }
            UpdateButtonDone();
        }

        private void ListView_Retailer_Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            // Works like the tag handler but without changing the text colour.
            var item = e.SelectedItem as FilterPageViewModel.ItemFilterModel;
            item.ExpandContractAccordion.Execute(null);
            ((ListView)sender).SelectedItem = null; //de-select
            OnPropertyChanged("ListView_Retailer_Handle_ItemSelected");
            // As with tags, the retailer filter follows whether any retailer is still selected, on
            // both button sets.
            if (pageModel.ListRetailerModel.Any(model => model.IsSelected))
            {
                btn_remove_retailer_filter.Opacity = 1;
                btn_remove_retailer_filter_android.Opacity = 1;
            }
            else
            {
                btn_remove_retailer_filter.Opacity = 0.3;
                btn_remove_retailer_filter_android.Opacity = 0.3;
            }
            UpdateButtonDone();
        }
    }
}
