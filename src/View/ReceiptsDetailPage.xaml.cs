/*
 * Shows one stored receipt as a page-curl image inside a web view, with a front and an optional
 * back side, and offers Share and Print from the toolbar. The constructor loads the receipt record
 * and either uses local image files that exist or starts a background download. Once `_front` and
 * `_back` hold image sources, a size change of the viewer or the end of the download builds the
 * HTML page with `CreateHtmlData` and loads it. Share and Print ask the page through JavaScript
 * which side is showing, then use that side's local file. If the first download yields no front
 * image, `RetryDownload` logs in again, refreshes the receipt URLs and the download runs one more
 * time.
 */
using SolvoRix.Business;
using SolvoRix.Model;
using SolvoRix.Resx;
using SolvoRix.Service;
using SolvoRix.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiptsDetailPage : ContentPage
    {
        /// <summary>
        /// Front image source passed into the page script: the local file path, or on iOS a base64
        /// data URL of that file; an empty string when no front image was obtained.
        /// </summary>
        private string _front;
        /// <summary>
        /// Back image source, built the same way as `_front`; set to an empty string when the
        /// receipt has no back URL, so the curl control gets an empty back argument.
        /// </summary>
        private string _back;

        /// <summary>
        /// Receipt record loaded in the constructor; the download and retry methods overwrite its
        /// URL and local path fields in place.
        /// </summary>
        private ReceiptsEntity receipt;
        /// <summary>
        /// Both commands are bound to the toolbar items below, and `BindingContext` is set to this
        /// page so bindings can reach them too.
        /// </summary>
        public Command ShareCommand { get; private set; }
        public Command PrintCommand { get; private set; }
        public ReceiptsDetailPage(string receiptId, string retailerName)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                imageWebViewer.Margin = new Thickness(0, 0, 0, 44);
            }

            QRCodeBusiness business = new QRCodeBusiness();
            receipt = business.GetReceiptsData(receiptId);


            Title = retailerName;
            // Fast path: the front file is already on disk, so no download is needed for it.
            // `SizeChanged` is hooked instead of rendering now because `CreateHtmlData` needs the
            // viewer's laid-out width and height.
            if (!string.IsNullOrEmpty(receipt.UrlLocal) && DependencyService.Get<IFileHelper>().IsFileExist(receipt.UrlLocal))
            {
                // On iOS the image is embedded as a data URL; other platforms get the raw local
                // path.
                _front = Device.RuntimePlatform == Device.iOS ? ToDataUrl(receipt.UrlLocal) : receipt.UrlLocal;
                if (!string.IsNullOrEmpty(receipt.BackUrlLocal) && DependencyService.Get<IFileHelper>().IsFileExist(receipt.BackUrlLocal))
                {
                    _back = Device.RuntimePlatform == Device.iOS ? ToDataUrl(receipt.BackUrlLocal) : receipt.BackUrlLocal;
                    imageWebViewer.SizeChanged += ImageWebViewer_SizeChange;
                }
                else if (string.IsNullOrEmpty(receipt.BackUrl))
                {
                    _back = "";
                    imageWebViewer.SizeChanged += ImageWebViewer_SizeChange;
                }
                else
                {
                    // A back URL exists but its file is missing: both sides are downloaded again
                    // in the background, and `DownloadReceiptImage` overwrites `_front` with the
                    // freshly downloaded copy.
                    indicator.IsRunning = true;
                    Task.Run(async () =>
                    {
                        ARDownloadService.AddDownloadImage(new DownloadItem
                        {
                            Id = receipt.ReceiptId,
                            Url1 = receipt.Url,
                            Url2 = receipt.BackUrl,
                            ImageType = Constant.ImageType.Receipts,
                            Start = DateTime.Now
                        });
                        // Passing true allows one retry through `RetryDownload` if the front comes
                        // back empty.
                        await DownloadReceiptImage(true);
                    });
                }
            }
            else
            {
                // Front not usable locally. If a local path was recorded but the file is gone, the
                // receipt URLs are refreshed from the server first. The retry result is ignored,
                // so the download then proceeds with whatever URLs the receipt holds.
                indicator.IsRunning = true;
                Task.Run(async () =>
                {
                    if (!string.IsNullOrEmpty(receipt.UrlLocal) && !DependencyService.Get<IFileHelper>().IsFileExist(receipt.UrlLocal))
                    {
                        await RetryDownload();
                    }
                    ARDownloadService.AddDownloadImage(new DownloadItem
                    {
                        Id = receipt.ReceiptId,
                        Url1 = receipt.Url,
                        Url2 = receipt.BackUrl,
                        ImageType = Constant.ImageType.Receipts,
                        Start = DateTime.Now
                    });
                    await DownloadReceiptImage(true);
                });
            }



            NavigationPage.SetHasNavigationBar(this, true);
            ShareCommand = new Command(Btn_Share_ClickedAsync);
            PrintCommand = new Command(Btn_Print_Clicked);
            BindingContext = this;

            // Android shows two secondary items labelled Share and Print. The other branch labels
            // share as "Action" and puts a command-less "FlexibleSpace" item between share and
            // print.
            if (Device.RuntimePlatform == Device.Android)
            {
                var itemShare = new ToolbarItem
                {
                    Command = ShareCommand,
                    Icon = "",
                    Text = "Share",
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                };

                var itemPrint = new ToolbarItem
                {
                    Command = PrintCommand,
                    Icon = "",
                    Text = "Print",
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                };

                ToolbarItems.Add(itemShare);
                ToolbarItems.Add(itemPrint);
            }
            else
            {
                var itemShare = new ToolbarItem
                {
                    Command = ShareCommand,
                    Icon = "",
                    Text = "Action",
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                };

                var itemPrint = new ToolbarItem
                {
                    Command = PrintCommand,
                    Icon = "ic_print.png",
                    Text = "Print",
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                };

                var item = new ToolbarItem
                {
                    Text = "FlexibleSpace",
                    Order = ToolbarItemOrder.Secondary
                };

                ToolbarItems.Add(itemShare);
                ToolbarItems.Add(item);
                ToolbarItems.Add(itemPrint);
            }

            // The flip button's script reports `isReceipt() - 0`, so "0" means the curl control
            // existed and was not on its front page when tapped. Only that case is tracked as a
            // "Flip" event.
            imageWebViewer.ActionInvoked += (sender, value) =>
            {
                if (value == "0")
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Flip", new Dictionary<string, string> {
                        { "RetailerId",receipt.RetailerId },
                        { "DeviceId",receipt.DeviceId },
                        { "ReceiptId",receipt.ReceiptId },
                        { "Tag",receipt.Tag },
                        { "FrontUrl",receipt.Url },
                        { "BackUrl",receipt.BackUrl }
                    });
                }
            };
        }





        /// <summary>
        /// Builds the whole HTML page for the curl viewer from the current `_front` and `_back`. It
        /// must run after layout, because it scales the content by the viewer's aspect ratio.
        /// </summary>
        private string CreateHtmlData()
        {
            double w = Math.Round(imageWebViewer.Width, 0);
            double h = Math.Round(imageWebViewer.Height, 0);

            int sw = App.ScreenWidth;
            int sh = App.ScreenHeight;

            // The content width is the screen width, and the height follows the viewer's
            // height-to-width ratio. Example: viewer 360×600 and screen width 1080 give imgScale
            // 1.667, sCw 1080 and sCh 1800.
            double imgScale = h / w;

            double sCw = sw;
            double sCh = sw * imgScale;


            // The flip button is a square a quarter of the content width, placed in the
            // bottom-right corner. With sCw 1080 and sCh 1800 it is 270 px, with left 810 and top
            // 1530.
            double flipButtonWidthHeight = sCw * (1.0 / 4.0);
            double buttonLeft = sCw - flipButtonWidthHeight;
            double buttonTop = sCh - flipButtonWidthHeight;

            // The icon layer is a third of the button minus 10, offset 20 from the button's far
            // edges. For a 270 button the icon is 80 px at position 170.
            var backgroundImageWidthHeight = flipButtonWidthHeight / 3.0 - 10.0;
            var backgroundImagePosition = flipButtonWidthHeight - backgroundImageWidthHeight - 20;


            StringBuilder css = new StringBuilder("");
            css.Append("<html>");
            css.Append("<head>");
            css.Append("<meta  id ='viewport' name='viewport' content ='target-densitydpi=device-dpi,height = device-height, width = device-width, initial-scale =1.0, maximum-scale = 1.0, minimum-scale =0.25, user-scalable=no'/>");
            css.Append("<link rel = 'stylesheet' href = 'leaflet-1.2.0.css'></link>");
            css.Append("<script type = 'text/javascript' src = 'jquery-1.2.6.min.js'></script>");
            css.Append("<script src = 'leaflet-1.2.0.js'></script>");
            css.Append("<script type = 'text/javascript' src = 'curl_page.js'></script>");
            css.Append("<script>");
            css.Append(@"var curlCtrl; ");
            css.Append(@"$(function(){");
            // At load the script rewrites the viewport with initial-scale 1/devicePixelRatio,
            // replacing the static meta content written above.
            css.Append(@"  var viewPortScale = 1/ window.devicePixelRatio; ");
            css.Append(@"  $('#viewport').attr('content','target-densitydpi=device-dpi,height = device-height, width = device-width,initial-scale ='+viewPortScale+', user-scalable=no'); ");
            // `jCurlPage` receives the front and back sources inside single-quoted JS string
            // literals, followed by the numeric width and height.
            css.Append(@" curlCtrl = $('#curlControl').jCurlPage('");
            css.Append(_front);
            css.Append("', '");
            css.Append(_back);
            css.Append("', ");
            // `InvariantCulture` keeps "." as the decimal separator on every device locale.
            // "1800,5" would split into two JS arguments, and "12,5px" would be invalid CSS.
            css.Append(sCw.ToString(CultureInfo.InvariantCulture));
            css.Append(", ");
            css.Append(sCh.ToString(CultureInfo.InvariantCulture));
            css.Append(");");
            // `CreateInvokeFunction` supplies script that sends the expression's value back to C#,
            // where it arrives through `ActionInvoked`.
            css.Append("  $('.flipButton').click(function(e){").Append(imageWebViewer.CreateInvokeFunction("isReceipt() - 0")).Append("  });");
            css.Append(" });");
            // Returns true when the curl control is not created yet or shows its front page;
            // subtracting 0 turns that into 1 or 0.
            css.Append("  function isReceipt(){ return !curlCtrl||curlCtrl.isFrontPage(); }");
            css.Append("</script>");
            css.Append("<style>.leaflet-control-container{ display: none;}.leaflet-container {background: #F5F5F5; margin:0px}");
            css.Append("body{margin:0px}");

            css.Append(".flipButton{");
            css.Append(" position: absolute;");
            css.Append(" border: none;");
            css.Append("-webkit-tap-highlight-color: rgba(0, 0, 0, 0);-webkit-transform: translateZ(0);");
            css.Append(" z-index: 999;");
            css.Append(" width: ").Append(flipButtonWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px;");
            css.Append(" height: ").Append(flipButtonWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px;");
            css.Append(" top: ").Append(buttonTop.ToString(CultureInfo.InvariantCulture)).Append("px;");
            css.Append(" left: ").Append(buttonLeft.ToString(CultureInfo.InvariantCulture)).Append("px;");
            css.Append("background-color: transparent;");
            // Two background layers: the icon at the computed size and offset, then the curl
            // corner image scaled with contain at the bottom right.
            css.Append("background-image: url('reward.png'),url('page_curls_crop_gray.png');");
            css.Append("background-size:").Append(backgroundImageWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px ").Append(backgroundImageWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px , contain;");
            css.Append("background-repeat: no-repeat,no-repeat;");
            css.Append("background-position: ").Append(backgroundImagePosition.ToString(CultureInfo.InvariantCulture)).Append("px ").Append(backgroundImagePosition.ToString(CultureInfo.InvariantCulture)).Append("px,right bottom;");
            css.Append("}");
            // The back-button variant swaps only the icon image and keeps the same sizes and
            // positions.
            css.Append(".flipButton.back-button{");
            css.Append("background-color: transparent;");
            css.Append("background-image: url('ic_receipts_list.png'),url('page_curls_crop_gray.png');");
            css.Append("background-size: ").Append(backgroundImageWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px ").Append(backgroundImageWidthHeight.ToString(CultureInfo.InvariantCulture)).Append("px , contain;");
            css.Append("background-repeat: no-repeat,no-repeat;");
            css.Append("background-position: ").Append(backgroundImagePosition.ToString(CultureInfo.InvariantCulture)).Append("px ").Append(backgroundImagePosition.ToString(CultureInfo.InvariantCulture)).Append("px, right bottom;");
            css.Append("}");
            // `hidden-button` removes the button from layout, while `invi-button` keeps its space
            // but hides it.
            css.Append(".flipButton.hidden-button{ display:none;}");
            css.Append(".flipButton.invi-button{ visibility:hidden;}");
            css.Append(".flipButton:focus { outline: none; border: none; }");
            css.Append(".flipButton:hover { outline: none; border: none; }");
            css.Append(".flipButton:active{ outline: none; border: none; }");
            css.Append(" </style>");
            css.Append("</head>");
            css.Append("<body>");
            css.Append(@"<div id = 'curlControl'></div>");
            css.Append(@" <button class='flipButton' ></button>");
            css.Append("</body>");
            css.Append("</html>");

            return css.ToString();
        }

        private Task<bool> IsReceipt()
        {
            // `var isReceipt;` does not overwrite an existing function of that name, and it keeps
            // the expression from throwing when the page has not defined it. Only the string "1"
            // counts as front, so an undefined result reads as back. `task.Result` rethrows if the
            // evaluation task faulted.
            return imageWebViewer.EvaluateJavascript(@"var isReceipt; isReceipt&&(isReceipt() - 0)").ContinueWith(task => task.Result == "1");
        }

        /// <summary>
        /// Also called directly from `DownloadReceiptImage` with a null argument. Every call
        /// rebuilds and reloads the whole page, so each size change reloads the viewer.
        /// </summary>
        public async void ImageWebViewer_SizeChange(object sender, EventArgs e)
        {
            var htmlSource = new HtmlWebViewSource();
            await Task.Delay(50);
            htmlSource.Html = CreateHtmlData();
            // The base URL from the platform service is where the relative names in the page
            // resolve: the leaflet files, the scripts and the png images.
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            imageWebViewer.Source = htmlSource;
        }

        protected override void OnAppearing()
        {
            // Logged on every appearance of the page, not just the first.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Receipt", new Dictionary<string, string> {
                { "RetailerId",receipt.RetailerId },
                { "DeviceId",receipt.DeviceId },
                { "ReceiptId",receipt.ReceiptId },
                { "Tag",receipt.Tag },
                { "FrontUrl",receipt.Url },
                { "BackUrl",receipt.BackUrl }
            });
            base.OnAppearing();
            App.SetIsMenuPage(false);
        }

        public async void Btn_Share_ClickedAsync()
        {
            string url;
            // A null result means the side now showing has no local file, so nothing is shared.
            if (await GetDisplayImageUrlAsync("Share") is string temp)
            {
                url = temp;
            }
            else
            {
                return;
            }

            // Sent through `MessagingCenter` under the "OpenShare" key; the body text is formatted
            // with the page title, which is the retailer name.
            MessagingCenter.Send(new Share
            {
                url = url,
                body = string.Format(ARResources.MESS_AR009_Message, Title),
                subject = "SolvoRix"
            }, "OpenShare");
        }

        private async Task<string> GetDisplayImageUrlAsync(string trackEventName)
        {
            // The back side is the default; if the page reports the front, the front file is used
            // instead.
            bool isFront = await IsReceipt();
            string url = receipt.BackUrlLocal, sides = "Back";
            if (isFront)
            {
                url = receipt.UrlLocal;
                sides = "Front";
            }

            // The analytics event is logged only when a file is actually returned, and it is named
            // by the caller: "Share" or "Print".
            if (url != "" && DependencyService.Get<IFileHelper>().IsFileExist(url))
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackEventName, new Dictionary<string, string> {
                    { "RetailerId",receipt.RetailerId },
                    { "DeviceId",receipt.DeviceId },
                    { "ReceiptId",receipt.ReceiptId },
                    { "Sides",sides },
                    { "Url",url }
                });
                return url;
            }
            return null;
        }

        public async void Btn_Print_Clicked()
        {
            string url;
            if (await GetDisplayImageUrlAsync("Print") is string temp)
            {
                url = temp;
            }
            else
            {
                return;
            }

            var receiptPrintModel = new ReceiptPrintModel(url);
            // iOS opens a modal print options page. Other platforms render the print template to
            // HTML, wrap it in an off-screen `WebView` and hand that to the file helper's `Print`.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var printOptionPage = new PrintOptionPage(receiptPrintModel);
                await Navigation.PushModalAsync(printOptionPage);
            }
            else
            {
                var template = new ReceiptPrintTemplate()
                {
                    Model = receiptPrintModel
                };

                var template_html = template.GenerateString();

                var core_html = new HtmlWebViewSource
                {
                    Html = template_html
                };

                var web = new WebView
                {
                    Source = core_html
                };

                receiptPrintModel.Web = web;
                DependencyService.Get<IFileHelper>().Print(receiptPrintModel, null);
            }
        }

        /// <summary>
        /// Downloads both sides at once and hides the viewer while they load. When first is true
        /// and the front comes back empty, it refreshes the URLs and calls itself once with first
        /// false, so there are at most two attempts.
        /// </summary>
        public async Task DownloadReceiptImage(bool first)
        {
            ARHttpService<BaseModel> httpService = new ARHttpService<BaseModel>();
            List<Task<Tuple<string, string>>> tasks = new List<Task<Tuple<string, string>>>();
            Device.BeginInvokeOnMainThread(() => imageWebViewer.IsVisible = false);
            tasks.Add(DownloadFileFromUrlAsync(httpService, receipt.Url));
            tasks.Add(DownloadFileFromUrlAsync(httpService, receipt.BackUrl));

            // After `WhenAll`, reading `.Result` does not block. Item1 is the local path and Item2
            // the display source for each side.
            await Task.WhenAll(tasks);
            receipt.UrlLocal = tasks[0].Result.Item1;
            _front = tasks[0].Result.Item2;
            receipt.BackUrlLocal = tasks[1].Result.Item1;
            _back = tasks[1].Result.Item2;
            if (_front == "" & first)
            {
                await RetryDownload();
                await DownloadReceiptImage(false);
            }
            else
            {
                // UI changes run on the main thread. A non-empty front path renders and shows the
                // viewer; otherwise an alert appears only when the device is offline. The
                // indicator stops in both cases.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (receipt.UrlLocal != "")
                    {
                        ImageWebViewer_SizeChange(imageWebViewer, null);
                        imageWebViewer.IsVisible = true;
                    }
                    else if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        DisplayAlert(ARResources.MESS_AR0008_Title, ARResources.MESS_AR0008_NoInternet, null, ARResources.MESS_AR0008_OK);
                    }
                    indicator.IsRunning = false;
                });
            }
        }

        private async Task<Tuple<string, string>> DownloadFileFromUrlAsync(ARHttpService<BaseModel> httpService, string url)
        {
            string urlLocal, shownUrl;
            // A null or empty URL yields an empty string without any network call.
            urlLocal = string.IsNullOrEmpty(url) ? "" : await httpService.DownloadFileFromUrl(url, "Temp", 0);
            shownUrl = (urlLocal != "" && Device.RuntimePlatform == Device.iOS) ? ToDataUrl(urlLocal) : urlLocal;
            return new Tuple<string, string>(urlLocal, shownUrl);
        }

        /// <summary>
        /// Logs in, fetches the receipt again, copies the fresh URLs, clears both local paths so
        /// they must be downloaded anew, and saves the record. It returns false and leaves the
        /// receipt unchanged if login or the fetch returns null.
        /// </summary>
        private async Task<bool> RetryDownload()
        {
            Device.BeginInvokeOnMainThread(() => imageWebViewer.IsVisible = false);
            AuthenticationBusiness AuthBuss = new AuthenticationBusiness();
            QRCodeBusiness QRBuss = new SolvoRix.Business.QRCodeBusiness();
            List<Task> tasks = new List<Task>();
            User user = null;
            // Each call is wrapped in `Task.Run` and awaited before the next step, so login and
            // fetch run strictly in sequence.
            tasks.Add(Task.Run(async () => { user = await AuthBuss.UserLogin(); }));
            await Task.WhenAll(tasks);
            if (user == null) { return false; }

            tasks = new List<Task>();
            Receipts result = null;
            tasks.Add(Task.Run(async () => { result = await QRBuss.GetReceipts(user.Session, receipt.RetailerId, receipt.DeviceId, receipt.ReceiptId); }));
            await Task.WhenAll(tasks);
            if (result == null) { return false; }
            receipt.BackUrl = result.BackUrl;
            receipt.Url = result.Url;
            receipt.BackUrlLocal = "";
            receipt.UrlLocal = "";

            QRBuss.UpdateReceipts(receipt);
            return true;
        }

        private string ToDataUrl(string srcPath)
        {
            // Reads the whole file into memory and always labels it `image/png`, whatever the
            // file's real format.
            return "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(srcPath));
        }
    }
}
