/*
 * Body shapes for the /auth/token call. AuthRequest is posted with snake_case names, and its
 * optional scope and user fields are left out of the JSON when null. AuthResponse reads back the
 * token and its lifetime in seconds, which sets how long the client caches it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class AuthResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// This is an int, so a missing expires_in reads as 0 rather than null.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    public class AuthRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("tenant_slug")]
        public string TenantSlug { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("scopes", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Scopes { get; set; }

        [JsonProperty("user_external_id", NullValueHandling = NullValueHandling.Ignore)]
        public string UserExternalId { get; set; }

        [JsonProperty("user_phone", NullValueHandling = NullValueHandling.Ignore)]
        public string UserPhone { get; set; }

        [JsonProperty("user_email", NullValueHandling = NullValueHandling.Ignore)]
        public string UserEmail { get; set; }
    }
}
