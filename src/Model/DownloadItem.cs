using System;
using SolvoRix.Utils;

namespace SolvoRix.Model
{
    /// <summary>
    /// Images to fetch for one row. Receipts: Id is the receipt id, Url1 the front, Url2 the back.
    /// Retailers: Id is the retailer id, Url1 the thumbnail, Url2 the picture.
    /// </summary>
    public class DownloadItem
    {
        public string Id { get; set; }
        public string Url1 { get; set; }
        public string Url2 { get; set; }
        public Constant.ImageType ImageType { get; set; }
        public DateTime Start { get; set; }
    }
}
