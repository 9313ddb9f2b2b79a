using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Retailer table of the old Android app's database.
    /// </summary>
    [Table("retailer")]
    public class AndroidRetailerEntity
    {
        [PrimaryKey]
        public string RetailerId { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string EngagementUrl { get; set; }
    }
}
