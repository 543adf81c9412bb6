/*
 * Body for POST /esp/captures, adding location, optional items and an optional amount to the order
 * reference and key from OrderRequest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class CaptureRequest : OrderRequest
    {
        [JsonProperty("location_id", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationId { get; set; }

        [JsonProperty("location_name", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationName { get; set; }

        /// <summary>
        /// Capture in the client leaves items and amount null, so only order, key and location are
        /// sent.
        /// </summary>
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public List<CaptureItem> Items { get; set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Amount { get; set; }
    }
}
