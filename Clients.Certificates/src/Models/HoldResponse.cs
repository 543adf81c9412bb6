/*
 * Reply to a hold: the ids of the holds created, the order reference they belong to and the total
 * amount held.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class HoldResponse
    {
        [JsonProperty("hold_ids")]
        public List<Guid> HoldIds { get; set; }

        [JsonProperty("order_ref")]
        public string OrderRef { get; set; }

        [JsonProperty("total_held")]
        public decimal TotalHeld { get; set; }
    }
}
