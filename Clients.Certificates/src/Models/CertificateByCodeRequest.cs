/*
 * Code and CVC for the by-code lookup. The client places them in the URL path and query string,
 * not in a JSON body.
 */
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class CertificateByCodeRequest
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("cvc", NullValueHandling = NullValueHandling.Ignore)]
        public string Cvc { get; set; }
    }
}
