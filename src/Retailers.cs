/*
 * JSON model of a retailer with its id, name, picture and thumbnail URLs, and the engagement URL
 * that CountIsNew later requires to be non-empty in the local copy.
 */
using SolvoRix.Model;
using Newtonsoft.Json;

namespace SolvoRix
{
    public class Retailers : BaseModel
    {
        [JsonProperty(PropertyName = "retailer_id")]
        public string RetailerId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "picture_url")]
        public string PictureUrl { get; set; }
        [JsonProperty(PropertyName = "thumbnail_url")]
        public string ThumbnailUrl { get; set; }
        [JsonProperty(PropertyName = "engagement_url")]
        public string EngagementUrl { get; set; }
    }
}
