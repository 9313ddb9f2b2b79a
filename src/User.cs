/*
 * Maps a JSON object with uuid, new_user, session and expiration keys onto string properties
 * through Newtonsoft.Json attributes, extending BaseModel.
 */
using SolvoRix.Model;
using Newtonsoft.Json;

namespace SolvoRix
{
    public class User : BaseModel
    {
        [JsonProperty(PropertyName = "uuid")]
        public string UuId { get; set; }
        [JsonProperty(PropertyName = "new_user")]
        public string NewUser { get; set; }
        [JsonProperty(PropertyName = "session")]
        public string Session { get; set; }
        [JsonProperty(PropertyName = "expiration")]
        public string Expiration { get; set; }
    }
}
