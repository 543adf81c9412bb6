/*
 * Per-certificate line for a capture, naming a hold or a certificate and an amount. Null ids are
 * left out of the JSON, while amount is always written.
 */
using System;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class CaptureItem
    {
        [JsonProperty("hold_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? HoldId { get; set; }

        [JsonProperty("certificate_id", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? CertificateId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
