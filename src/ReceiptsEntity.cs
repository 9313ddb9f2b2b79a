/*
 * Local receipts row keyed by ReceiptId. Beside the server fields it keeps a Tag and local
 * counterparts of both URLs.
 */
using SQLite;

namespace SolvoRix
{
    [Table("receipts")]
    public class ReceiptsEntity
    {
        public string RetailerId { get; set; }
        public string DeviceId { get; set; }
        [PrimaryKey]
        public string ReceiptId { get; set; }
        public string Url { get; set; }
        public string BackUrl { get; set; }
        public string Uploaded { get; set; }
        public string Tag { get; set; }
        public string UrlLocal { get; set; }
        public string BackUrlLocal { get; set; }
    }
}
