/*
 * JSON model of a receipt from the server, with the retailer, device and receipt ids, the url and
 * back_url addresses, and the uploaded value kept as a string.
 */
using SolvoRix.Model;
using Newtonsoft.Json;

namespace SolvoRix
{
    public class Receipts : BaseModel
    {
        [JsonProperty(PropertyName = "retailer_id")]
        public string RetailerId { get; set; }
        [JsonProperty(PropertyName = "device_id")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "receipt_id")]
        public string ReceiptId { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "back_url")]
        public string BackUrl { get; set; }
        [JsonProperty(PropertyName = "uploaded")]
        public string Uploaded { get; set; }
    }
}
