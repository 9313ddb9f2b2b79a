/*
 * Same payload shape as QRCodedDecoder but carrying a beacon id (beacon_id) instead of a receipt
 * id. The class is internal, so only this assembly can use it.
 */
using SolvoRix.Model;
using Newtonsoft.Json;
using System;

namespace SolvoRix
{
    class QRCodedDecoder2 : BaseModel
    {
        public QRCodedDecoder2(String retailerId, String deviceId, String beaconId)
        {
            RetailerId = retailerId;
            DeviceId = deviceId;
            BeaconId = beaconId;
        }

        [JsonProperty(PropertyName = "retailer_id")]
        public string RetailerId { get; set; }
        [JsonProperty(PropertyName = "device_id")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "beacon_id")]
        public string BeaconId { get; set; }
    }
}
