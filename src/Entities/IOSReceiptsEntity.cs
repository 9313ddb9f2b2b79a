using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Receipt table of the old iOS app's database (Core Data style: integer key ZPK, Upload in
    /// seconds since 2001-01-01 UTC).
    /// </summary>
    [Table("ZRECEIPT")]
    public class IOSReceiptsEntity
    {
        [PrimaryKey]
        public int ZPK { get; set; }
        public string RetailerId { get; set; }
        public string DeviceId { get; set; }
        public string ReceiptId { get; set; }
        public string Url { get; set; }
        public string BackUrl { get; set; }
        public long Upload { get; set; }
    }
}
