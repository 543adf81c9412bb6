/*
 * Body for POST /esp/holds. HoldItem names one certificate by its id string. HoldRequest adds
 * location, amount and the item list to the order reference and key from OrderRequest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class HoldItem
    {
        [JsonProperty("certificate_id")]
        public string CertificateId { get; set; }
    }

    public class HoldRequest : OrderRequest
    {
        [JsonProperty("location_id", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationId { get; set; }

        [JsonProperty("location_name", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationName { get; set; }

        /// <summary>
        /// NullValueHandling has no effect on a non-nullable decimal, so amount is always written,
        /// including 0.
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal Amount { get; set; }

        [JsonProperty("items")]
        public List<HoldItem> Items { get; set; }
    }
}
