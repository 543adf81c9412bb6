/*
 * Contract for the certificates client: token calls, certificate lookups by guest phone or by
 * code, and the hold, capture, release and refund steps of an order, each returning a
 * RestResponse.
 */
using System.Collections.Generic;
using Clients.Certificates.Models;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Clients.Certificates.Interfaces
{
    public interface ICertificatesClient
    {
        RestResponse<AuthResponse> GetAuth();
        RestResponse<AuthResponse> GetAccessToken(string tenantSlug, string clientSecret);
        RestResponse<GuestCertificatesResponse> GetGuestCertificates(string phone);
        RestResponse<CertificateResponse> GetCertificateByCode(string code, string cvc);
        RestResponse<HoldResponse> CreateHold(IReadOnlyList<string> certificateIds, decimal amount, string orderRef, string locationId, string locationName);
        RestResponse<CaptureResponse> Capture(string orderRef, string locationId, string locationName);
        RestResponse<JToken> Release(string orderRef);
        RestResponse<RefundResponse> Refund(string orderRef);
    }
}
