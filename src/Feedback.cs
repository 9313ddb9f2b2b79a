/*
 * JSON body that GetFeedback sends, holding the app key, session, device id, receipt date and
 * answer as strings under snake_case names such as device_id and receipt_date.
 */
using SolvoRix.Model;
using Newtonsoft.Json;

namespace SolvoRix
{
    public class Feedback : BaseModel
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
        [JsonProperty(PropertyName = "session")]
        public string Session { get; set; }
        [JsonProperty(PropertyName = "device_id")]
        public string Device_Id { get; set; }
        [JsonProperty(PropertyName = "receipt_date")]
        public string Receipt_Date { get; set; }
        [JsonProperty(PropertyName = "answer")]
        public string Answer { get; set; }
    }
}
