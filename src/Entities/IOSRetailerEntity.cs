using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Retailer table of the old iOS app's database. UpdatedEngage is 1 when the engagement link
    /// was not read yet.
    /// </summary>
    [Table("ZRETAILER")]
    public class IOSRetailerEntity
    {
        [PrimaryKey]
        public int ZPK { get; set; }
        public string RetailerId { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string EngagementUrl { get; set; }
        public int UpdatedEngage { get; set; }
    }
}
