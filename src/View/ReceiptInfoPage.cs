using Xamarin.Forms;

namespace SolvoRix.View
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("View\\ReceiptInfoPage.xaml")]
    public class ReceiptInfoPage : global::Xamarin.Forms.ContentPage
    {
        SolvoRix.Model.ReceiptsListPageItem _receiptItem;
        global::Xamarin.Forms.StackLayout layoutTagBussiness;
        global::Xamarin.Forms.StackLayout layoutTagPersonal;
#pragma warning disable 169, 649
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.BoxView headerMarginTop;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout header;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label lbReceiptName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label lbDateTime;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Button btnSelectTag;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout viewTags;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::FFImageLoading.Forms.CachedImage img;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout footer;
#pragma warning restore 169, 649

        bool isLoadEditPage = true;
        private readonly object lockLoadEditPage = new object();
        public ReceiptInfoPage(SolvoRix.Model.ReceiptsListPageItem itemReceipt)
        {
            InitializeComponent();

            headerMarginTop.HeightRequest = Xamarin.Forms.DependencyService.Get<SolvoRix.Utils.IDevice>().StatusBarHeight;
            var width = App.ScreenWidth;
            var totalBoxes = width / 15 + 1;
            for (int i = 0; i < totalBoxes; i++)
            {
                var imgDown = new global::Xamarin.Forms.Image();
                var imgUp = new global::Xamarin.Forms.Image();
                imgDown.Source = Xamarin.Forms.ImageSource.FromFile("ic_triangle_down.png");
                header.Children.Add(imgDown);
                imgUp.Source = Xamarin.Forms.ImageSource.FromFile("ic_triangle_up.png");
                footer.Children.Add(imgUp);
            }

            btnSelectTag.HeightRequest = 50;
            btnSelectTag.MinimumWidthRequest = DependencyService.Get<Utils.IFileHelper>().CaculateWidthofText(Resx.ARResources.ARSC011_Button_SelectTags, 17) + 20;
            btnSelectTag.WidthRequest = DependencyService.Get<Utils.IFileHelper>().CaculateWidthofText(Resx.ARResources.ARSC011_Button_SelectTags, 17) + 20;
            _receiptItem = itemReceipt;
            lbReceiptName.Text = _receiptItem.RetailerName;
            var date = string.Format(Resx.ARResources.FORMAT_DATE, _receiptItem.LastDate);
            lbDateTime.Text = date;

            img.Source = _receiptItem.ThumbImage;

            layoutTagBussiness = new StackLayout()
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

            Xamarin.Forms.MessagingCenter.Subscribe<ReceiptInfoPage>(this, "UpdateListTags", (sender) =>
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

        protected override void OnAppearing()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Receipt Info");
            isLoadEditPage = true;
            base.OnAppearing();
        }

        private void UpdateListTags()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                viewTags.Children.Clear();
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

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ReceiptInfoPage));
            headerMarginTop = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "headerMarginTop");
            header = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "header");
            lbReceiptName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbReceiptName");
            lbDateTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbDateTime");
            btnSelectTag = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "btnSelectTag");
            viewTags = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "viewTags");
            img = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::FFImageLoading.Forms.CachedImage>(this, "img");
            footer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "footer");
        }
    }
}
