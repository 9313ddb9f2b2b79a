/*
 * Shows a modal list of paper sizes loaded from an embedded JSON resource. When one is picked, it
 * renders the receipt model to HTML and passes the model and the chosen size to the platform file
 * helper for printing. The page closes either from Cancel or when a "FinishPrint" message arrives,
 * and both paths drop the subscription before popping the modal.
 */
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.View
{
    public partial class PrintOptionPage : ContentPage
    {
        private ReceiptPrintModel _printModel;
        public List<PaperSizeModel> listPaperSize;

        public PrintOptionPage(ReceiptPrintModel model)
        {
            InitializeComponent();
            // Customise Cancel button width and Text label margin
            {
                btnCancel.WidthRequest = DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC006_Button_Cancel, 17);
                // Adds the Cancel width to half the title width; if that exceeds a quarter of the
                // screen, the title is shifted right by the excess plus 10, e.g. space 120 on a
                // 400-wide screen gives a left margin of 120 - 100 + 10 = 30.
                var space = btnCancel.WidthRequest + DependencyService.Get<IFileHelper>().CaculateWidthofText(ARResources.ARSC006_Title, 17) / 2;
                if (space > App.ScreenWidth / 4)
                {
                    lbTitle.Margin = new Thickness(space - App.ScreenWidth / 4 + 10, 0, 0, 0);
                }
            }

            _printModel = model;
            var assembly = typeof(PrintOptionPage).GetTypeInfo().Assembly;
            // The name must match the embedded resource exactly; otherwise the stream is null and
            // the StreamReader constructor throws.
            Stream stream = assembly.GetManifestResourceStream("SolvoRix.PaperSize.json");
            using (var reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                listPaperSize = JsonConvert.DeserializeObject<List<PaperSizeModel>>(json);
            }

            ListViewPaperSize.BindingContext = this;
            ListViewPaperSize.ItemsSource = listPaperSize;
            // add MessagingCenter Subscriber close modal page when receiving message
            MessagingCenter.Subscribe<string>(this, "FinishPrint", (obj) =>
            {
                // Unsubscribing first makes the handler act only once for this page instance.
                MessagingCenter.Unsubscribe<string>(this, "FinishPrint");
                this.Navigation.PopModalAsync(true);
            });
        }

        protected override void OnAppearing()
        {
            //Add analytics data for this page
            Analytics.TrackEvent("Print Option", null);
            base.OnAppearing();
        }


        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<string>(this, "FinishPrint");
            this.Navigation.PopModalAsync(true);
        }
       
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below fires this handler again with a null item, which
            // returns here; clearing also lets the same size be picked twice in a row.
            if (e.SelectedItem == null)
            {
                return;
            }
            PaperSizeModel selected = e.SelectedItem as PaperSizeModel ;
            ((ListView)sender).SelectedItem = null;
            OnPropertyChanged("Handle_ItemSelected");

            var template = new ReceiptPrintTemplate();
            template.Model = _printModel;
            string html = template.GenerateString();

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = html;
            // The rendered HTML travels to the print helper on the model as a WebView source.
            _printModel.Web = new WebView() { Source = htmlSource };

            DependencyService.Get<IFileHelper>().Print(_printModel, selected);
        }
    }

    /// <summary>
    /// One entry of PaperSize.json, with each property filled from the JSON key named in its
    /// attribute.
    /// </summary>
    public class PaperSizeModel : BaseViewModel
    {
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get; set;
        }
        [JsonProperty(PropertyName = "mm")]
        public string Mm
        {
            get; set;
        }
        [JsonProperty(PropertyName = "in")]
        public string In
        {
            get; set;
        }
        [JsonProperty(PropertyName = "ptsW")]
        public double PtsW
        {
            get; set;
        }
        [JsonProperty(PropertyName = "ptsH")]
        public double PtsH
        {
            get; set;
        }
    }
}
