/*
 * Read-side certificate models. CertificateResponse is one certificate, returned by the by-code
 * lookup and inside the guest list. GuestCertificatesRequest holds the guest lookup filter, and
 * GuestCertificatesResponse wraps the list with a total. Nullable ids and timestamps read as null
 * when the field is absent or null.
 */
using System;
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class CertificateResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("code_masked")]
        public string CodeMasked { get; set; }

        [JsonProperty("face_value")]
        public decimal FaceValue { get; set; }

        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("design")]
        public string Design { get; set; }

        [JsonProperty("design_id")]
        public Guid? DesignId { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("greeting")]
        public string Greeting { get; set; }

        [JsonProperty("recipient_phone")]
        public string RecipientPhone { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("scheduled_at")]
        public DateTimeOffset? ScheduledAt { get; set; }

        [JsonProperty("schedule_timezone")]
        public string ScheduleTimezone { get; set; }

        [JsonProperty("delivered_at")]
        public DateTimeOffset? DeliveredAt { get; set; }

        [JsonProperty("claimed_at")]
        public DateTimeOffset? ClaimedAt { get; set; }

        [JsonProperty("delivery_status")]
        public string DeliveryStatus { get; set; }

        [JsonProperty("claim_url")]
        public string ClaimUrl { get; set; }

        /// <summary>
        /// This is non-nullable, so an absent has_cvc reads as false.
        /// </summary>
        [JsonProperty("has_cvc")]
        public bool HasCvc { get; set; }

        [JsonProperty("code_formatted")]
        public string CodeFormatted { get; set; }
    }

    /// <summary>
    /// GetGuestCertificates copies only Phone, into a query parameter. ExternalId is not sent, and
    /// the JSON attributes have no effect on query strings.
    /// </summary>
    public class GuestCertificatesRequest
    {
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        [JsonProperty("external_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalId { get; set; }
    }

    public class GuestCertificatesResponse
    {
        /// <summary>
        /// An absent total_available reads as 0, because the decimal is not nullable.
        /// </summary>
        [JsonProperty("total_available")]
        public decimal TotalAvailable { get; set; }

        [JsonProperty("certificates")]
        public System.Collections.Generic.List<CertificateResponse> Certificates { get; set; }
    }
}
