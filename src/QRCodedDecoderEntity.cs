/*
 * Local decoded-code row keyed by ReceiptId, so each receipt holds at most one code.
 */
using SQLite;

namespace SolvoRix
{
    [Table("qrcodeeddecoder")]
    public class QRCodedDecoderEntity
    {
        public string RetailerId { get; set; }
        public string DeviceId { get; set; }
        [PrimaryKey]
        public string ReceiptId { get; set; }
        public string Code { get; set; }
    }
}
