/*
 * Local retailers row keyed by RetailerId that adds local copies of the picture URLs and an IsNew
 * flag stored as 0 or 1.
 */
using SQLite;

namespace SolvoRix
{
    [Table("retailers")]
    public class RetailersEntity
    {
        [PrimaryKey]
        public string RetailerId { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string EngagementUrl { get; set; }
        public string ThumbnailUrlLocal { get; set; }
        public string PictureUrlLocal { get; set; }
        public bool IsNew { get; set; }
    }
}
