using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Tag table of the old iOS app's database: ReceiptId is the receipt's ZPK; Tag 1 is Personal,
    /// any other value Business.
    /// </summary>
    [Table("ZTAG")]
    public class IOSTagEntity
    {
        [PrimaryKey]
        public int ZPK { get; set; }
        public int ReceiptId { get; set; }
        public int Tag { get; set; }
    }
}
