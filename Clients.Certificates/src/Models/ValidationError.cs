/*
 * Shape of a validation error reply: a detail list in which each entry gives a location path of
 * mixed tokens, a message, an error type, the offending input and extra context, with the loose
 * parts kept as raw JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clients.Certificates.Models
{
    public class ValidationError
    {
        [JsonProperty("loc")]
        public List<JToken> Loc { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("input")]
        public JToken Input { get; set; }

        [JsonProperty("ctx")]
        public JObject Ctx { get; set; }
    }

    public class ValidationErrorResponse
    {
        [JsonProperty("detail")]
        public List<ValidationError> Detail { get; set; }
    }
}
