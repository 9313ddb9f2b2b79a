using System;
using System.Net;
using SolvoRix.Model;

namespace SolvoRix.View
{
    /// <summary>
    /// The HTML page that prints a receipt: the receipt image (Model.Url) across the page width.
    /// </summary>
    public class ReceiptPrintTemplate
    {
        public ReceiptPrintModel Model { get; set; }

        public string GenerateString()
        {
            string src = Model.Url;
            if (Uri.TryCreate(Model.Url, UriKind.Absolute, out Uri uri))
            {
                src = uri.AbsoluteUri;
            }
            return "<!DOCTYPE html><html><head><meta charset='utf-8'/>"
                + "<style>body{margin:0}img{display:block;width:100%;height:auto}</style></head>"
                + "<body><img src='" + WebUtility.HtmlEncode(src) + "'/></body></html>";
        }
    }
}
