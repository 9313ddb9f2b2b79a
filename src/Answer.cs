/*
 * Integer reply that the server sends under the JSON field "answer".
 */
using Newtonsoft.Json;
using SQLite;

namespace SolvoRix
{
    /// <summary>
    /// Answer
    /// </summary>
    public class Answer
    {
        [JsonProperty(PropertyName = "answer")]
        public int GetAnswer { get; set; }
    }
}
