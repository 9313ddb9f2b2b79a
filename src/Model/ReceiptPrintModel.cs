using Xamarin.Forms;

namespace SolvoRix.Model
{
    public class ReceiptPrintModel
    {
        public ReceiptPrintModel(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Local path of the receipt image to print.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The web view holding the page to print.
        /// </summary>
        public WebView Web { get; set; }
    }
}
