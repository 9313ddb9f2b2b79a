/*
 * Envelope whose "result" field holds the payload, for example {"result":{"answer":1}}.
 */
using Newtonsoft.Json;
using SQLite;

namespace SolvoRix
{
    /// <summary>
    /// Result
    /// </summary>
    public class Result<T>
    {
        [JsonProperty(PropertyName = "result")]
        public T GetResult { get; set; }
    }
}
