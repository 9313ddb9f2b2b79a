using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolvoRix.Resx;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.Model
{
    /// <summary>
    /// One row of the receipt list: the receipt's ids, its retailer's name and images, its date
    /// and its tags, read from the receipt's tag JSON (Constant.JsonString.JSON_TAG_DEFAULT format;
    /// empty means neither tag).
    /// </summary>
    public class ReceiptsListPageItem
    {
        public ReceiptsListPageItem(QRCodedDecoder totalId, ReceiptsEntity receipt, DateTime lastDate, RetailersEntity retailer, string tag)
        {
            TotalID = totalId;
            ReceiptId = receipt.ReceiptId;
            RetailerName = retailer?.Name;
            LastDate = lastDate;
            ThumbImage = ImageOf(retailer?.ThumbnailUrlLocal, retailer?.ThumbnailUrl);
            PictureImage = ImageOf(retailer?.PictureUrlLocal, retailer?.PictureUrl);
            TagBusiness = new TagItem(Constant.Name.BUSINESS);
            TagPersonal = new TagItem(Constant.Name.PERSONAL);
            ReadTags(tag);
        }

        public QRCodedDecoder TotalID { get; set; }
        public string ReceiptId { get; set; }
        public string RetailerName { get; set; }
        public DateTime LastDate { get; set; }
        public ImageSource ThumbImage { get; set; }
        public ImageSource PictureImage { get; set; }

        /// <summary>
        /// The scanned QR code or beacon name the receipt came from.
        /// </summary>
        public string Code { get; set; }

        public TagItem TagBusiness { get; set; }
        public TagItem TagPersonal { get; set; }

        void ReadTags(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
            try
            {
                foreach (var item in JObject.Parse(tag)["tags"])
                {
                    var key = (string)item["key"];
                    var value = (bool)item["value"];
                    if (Constant.Name.BUSINESS.Equals(key))
                    {
                        TagBusiness.IsSelected = value;
                    }
                    else if (Constant.Name.PERSONAL.Equals(key))
                    {
                        TagPersonal.IsSelected = value;
                    }
                }
            }
            catch (JsonException)
            {
                // Not the tag format: neither tag.
            }
        }

        /// <summary>
        /// The downloaded file when there is one, else the URL, else the placeholder image.
        /// </summary>
        public static ImageSource ImageOf(string localPath, string url)
        {
            if (!string.IsNullOrEmpty(localPath) && DependencyService.Get<IFileHelper>().IsFileExist(localPath))
            {
                return ImageSource.FromFile(localPath);
            }
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return ImageSource.FromUri(uri);
            }
            return ImageSource.FromFile(Constant.ImageName.PLACE_HOLDER);
        }
    }

    /// <summary>
    /// A receipt tag: Name is the Constant.Name value, LocalizeName the text shown.
    /// </summary>
    public class TagItem : BaseViewModel
    {
        bool _isSelected;

        public TagItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string LocalizeName => Constant.Name.BUSINESS.Equals(Name) ? ARResources.MESS_AR0005_Business : ARResources.MESS_AR0005_Personal;
    }
}
