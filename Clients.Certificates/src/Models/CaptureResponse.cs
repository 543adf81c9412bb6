/*
 * Reply to a capture: the order reference and a list of transactions. Each transaction ties a
 * certificate to an amount and the balance left after it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class CaptureResponse
    {
        [JsonProperty("order_ref")]
        public string OrderRef { get; set; }

        [JsonProperty("transactions")]
        public List<CaptureTransaction> Transactions { get; set; }
    }

    public class CaptureTransaction
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("certificate_id")]
        public Guid CertificateId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("balance_after")]
        public decimal BalanceAfter { get; set; }
    }
}
