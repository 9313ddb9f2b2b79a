/*
 * JSON payload that ties a retailer, device and receipt together. The constructor sets all three
 * ids, which are serialized as retailer_id, device_id and receipt_id.
 */
using SolvoRix.Model;
using Newtonsoft.Json;
using System;

namespace SolvoRix
{
    public class QRCodedDecoder : BaseModel
    {
        public QRCodedDecoder(String retailerId, String deviceId, String receiptId)
        {
            RetailerId = retailerId;
            DeviceId = deviceId;
            ReceiptId = receiptId;
        }

        [JsonProperty(PropertyName = "retailer_id")]
        public string RetailerId { get; set; }
        [JsonProperty(PropertyName = "device_id")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "receipt_id")]
        public string ReceiptId { get; set; }
    }
}
