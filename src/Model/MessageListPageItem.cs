using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.Model
{
    /// <summary>
    /// One row of the message list: a retailer with an engagement link. A new (unread) link shows
    /// the bell and a black name; a read one a blue name.
    /// </summary>
    public class MessageListPageItem : BaseViewModel
    {
        bool _isNew;
        Color _color;

        public MessageListPageItem(RetailersEntity retailer)
        {
            RetailerId = retailer.RetailerId;
            RetailerName = retailer.Name;
            EngagementUrl = retailer.EngagementUrl;
            ThumbImage = ReceiptsListPageItem.ImageOf(retailer.ThumbnailUrlLocal, retailer.ThumbnailUrl);
            IsNew = retailer.IsNew;
            Color = retailer.IsNew ? Color.Black : Color.FromHex(Constant.ColorHex.TEXT_CELL_COLOR_BLUE);
        }

        public string RetailerId { get; set; }
        public string RetailerName { get; set; }
        public string EngagementUrl { get; set; }
        public ImageSource ThumbImage { get; set; }

        public bool IsNew
        {
            get => _isNew;
            set
            {
                _isNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
    }
}
