/*
 * Body for POST /esp/refund. It does not extend OrderRequest, so order_ref is optional here and
 * left out when null, as are the transaction, check and amount fields.
 */
using System;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class RefundRequest
    {
        [JsonProperty("transaction_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? TransactionId { get; set; }

        [JsonProperty("check_ref", NullValueHandling = NullValueHandling.Ignore)]
        public string CheckRef { get; set; }

        [JsonProperty("order_ref", NullValueHandling = NullValueHandling.Ignore)]
        public string OrderRef { get; set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Always written, even when null.
        /// </summary>
        [JsonProperty("idempotency_key")]
        public string IdempotencyKey { get; set; }
    }
}
