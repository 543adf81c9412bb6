using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    /// <summary>
    /// Base for hold, capture and release; OrderRef ties them together. Every client call sends a
    /// fresh Guid key.
    /// </summary>
    public class OrderRequest
    {
        [JsonProperty("order_ref")]
        public string OrderRef { get; set; }

        [JsonProperty("idempotency_key")]
        public string IdempotencyKey { get; set; }
    }
}
