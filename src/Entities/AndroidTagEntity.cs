using SQLite;

namespace SolvoRix.Entities
{
    /// <summary>
    /// Receipt tag table of the old Android app's database: TagId "2" is Personal, any other
    /// value Business.
    /// </summary>
    [Table("receipt_tag")]
    public class AndroidTagEntity
    {
        public string ReceiptId { get; set; }
        public string TagId { get; set; }
    }
}
