using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    /// <summary>
    /// Base for hold, capture and release; OrderRef ties them together. Each call sends a new Guid
    /// key, except a retry after a lost reply, which sends the same one again.
    /// </summary>
    public class OrderRequest
    {
        [JsonProperty("order_ref")]
        public string OrderRef { get; set; }

        [JsonProperty("idempotency_key")]
        public string IdempotencyKey { get; set; }
    }
}
