/*
 * Reply to a refund: a transaction id, the certificate it applies to, the amount and the balance
 * after it.
 */
using System;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class RefundResponse
    {
        [JsonProperty("transaction_id")]
        public Guid TransactionId { get; set; }

        [JsonProperty("certificate_id")]
        public Guid CertificateId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("balance_after")]
        public decimal BalanceAfter { get; set; }
    }
}
