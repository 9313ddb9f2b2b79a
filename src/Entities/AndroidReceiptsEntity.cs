using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Receipt table of the old Android app's database. Upload is "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    [Table("receipt")]
    public class AndroidReceiptsEntity
    {
        [PrimaryKey]
        public string ReceiptId { get; set; }
        public string RetailerId { get; set; }
        public string DeviceId { get; set; }
        public string Url { get; set; }
        public string BackUrl { get; set; }
        public string Upload { get; set; }
    }
}
