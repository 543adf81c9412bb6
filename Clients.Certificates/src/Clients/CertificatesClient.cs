/*
 * Wraps a certificates REST service and returns a RestResponse from every call instead of
 * throwing, turning exceptions into responses that carry ErrorException and ErrorMessage. Each
 * service call first gets a bearer token through GetAuth, which caches the token response under a
 * key derived from the configuration. It then builds a fresh RestClient, sends the request and
 * returns the reply. Hold, capture, release and refund each turn their arguments into an operation
 * string and reuse the idempotency key stored for it in a shared concurrent dictionary until a
 * reply with a status code arrives. A 401 reply or a failed token response evicts the cached
 * token, so the next call requests a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Clients.Certificates.Models;
using Clients.General.Extensions;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using CertificateInterfaces = Clients.Certificates.Interfaces;

namespace Clients.Certificates.Clients
{
    public class CertificatesClient : CertificateInterfaces.ICertificatesClient
    {
        private readonly CertificatesConfig _config;
        private readonly ILogger _logger;
        private readonly IAppCache _cache;
        /// <summary>
        /// Cache key for the token response. Hashing server, tenant and secret together gives
        /// clients built with different settings separate cache entries, and the secret text never
        /// appears in the key itself.
        /// </summary>
        private readonly string _authKey;
        /// <summary>
        /// Maps each serialized operation string to the Guid key sent for it. An entry lives from
        /// the first attempt until a reply with a nonzero status code, and it is shared by all
        /// threads using this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _idempotencyKeys = new ConcurrentDictionary<string, string>();

        public CertificatesClient(
            CertificatesConfig config,
            ILogger logger,
            IAppCache cache)
        {
            _config = config;
            _logger = logger;
            _cache = cache;
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                // The newline separators keep field boundaries in the hash, so server "ab" with
                // tenant "c" and server "a" with tenant "bc" produce different keys.
                var material = config.Server + "\n" + config.TenantSlug + "\n" + config.ClientSecret;
                _authKey = "certificates-auth-" + Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(material)));
            }
        }

        public RestResponse<AuthResponse> GetAuth()
        {
            try
            {
                // The factory runs only on a cache miss. Whatever it returns, failed or not, is
                // stored first and then removed below if it failed.
                var response = _cache.GetOrAdd(_authKey, entry =>
                {
                    // The time is taken before the request is sent, so network delay shortens the
                    // cached lifetime instead of pushing it past the token's own expiry.
                    var startedAt = DateTimeOffset.UtcNow;
                    var authResponse = RequestToken(_config.TenantSlug, _config.ClientSecret);
                    // expires_in is in seconds, so 3600 makes the entry expire an hour after the
                    // request started. When Data is null, as on a failed call, 3000 seconds is
                    // used instead. A reply without expires_in deserializes to 0, which expires
                    // the entry at once.
                    entry.AbsoluteExpiration = startedAt.AddSeconds(authResponse.Data?.ExpiresIn ?? 3000);
                    return authResponse;
                });

                // A failed token response is evicted so the next call retries the request instead
                // of reusing the failure for up to 3000 seconds.
                if (!response.IsSuccessful)
                {
                    _cache.Remove(_authKey);
                }

                return response;
            }
            catch (Exception exception)
            {
                // Errors from the cache or the factory come back as a response whose IsSuccessful
                // is false, and Execute passes that on to its caller.
                return new RestResponse<AuthResponse>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }

        /// <summary>
        /// Requests a token for the given credentials directly, bypassing both the cache and the
        /// configured credentials.
        /// </summary>
        public RestResponse<AuthResponse> GetAccessToken(string tenantSlug, string clientSecret)
        {
            return RequestToken(tenantSlug, clientSecret);
        }

        private RestResponse<AuthResponse> RequestToken(string tenantSlug, string clientSecret)
        {
            try
            {
                // Blank credentials fail before any network call. The exception is caught below
                // and returned as an error response.
                if (String.IsNullOrWhiteSpace(tenantSlug) || String.IsNullOrWhiteSpace(clientSecret))
                {
                    throw new InvalidOperationException("Не настроена авторизация сервиса сертификатов.");
                }

                var request = new RestRequest("/auth/token", Method.Post)
                    .AddJsonBody(new AuthRequest
                    {
                        ClientId = "esp",
                        TenantSlug = tenantSlug,
                        ClientSecret = clientSecret
                    }, "application/json");
                using (var restClient = GetClient())
                {
                    var response = restClient.Execute<AuthResponse>(request, _logger);
                    // A 2xx reply without an access token is marked as an error so that
                    // IsSuccessful turns false. GetAuth then evicts it, and Execute never sends an
                    // empty Bearer header.
                    if (response.IsSuccessful && String.IsNullOrWhiteSpace(response.Data?.AccessToken))
                    {
                        response.ErrorException = new InvalidOperationException("Сервис сертификатов не вернул токен авторизации.");
                        response.ErrorMessage = response.ErrorException.Message;
                        response.ResponseStatus = ResponseStatus.Error;
                    }

                    return response;
                }
            }
            catch (Exception exception)
            {
                return new RestResponse<AuthResponse>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }

        public RestResponse<GuestCertificatesResponse> GetGuestCertificates(string phone)
        {
            var query = new GuestCertificatesRequest { Phone = phone };
            // The request is built inside a factory so that Execute creates it only after a token
            // has been obtained.
            return Execute<GuestCertificatesResponse>(() => new RestRequest("/esp/guests/certificates", Method.Get)
                .AddQueryParameter("phone", query.Phone));
        }

        public RestResponse<CertificateResponse> GetCertificateByCode(string code, string cvc)
        {
            var query = new CertificateByCodeRequest { Code = code, Cvc = cvc };
            return Execute<CertificateResponse>(() => new RestRequest("/esp/certificates/by-code/{code}", Method.Get)
                .AddUrlSegment("code", query.Code)
                .AddQueryParameter("cvc", query.Cvc));
        }

        /// <summary>
        /// Each certificate id becomes one item in the body, while the amount is sent once for the
        /// whole hold.
        /// </summary>
        public RestResponse<HoldResponse> CreateHold(System.Collections.Generic.IReadOnlyList<string> certificateIds, decimal amount, string orderRef, string locationId, string locationName)
        {
            // Calling again with the same arguments after a reply was lost sends the same key, so
            // the server can deduplicate the retry; once a reply arrives, the next call gets a new
            // key.
            var operation = JsonConvert.SerializeObject(new object[] { "holds", certificateIds, amount, orderRef, locationId, locationName });
            // The order of the certificate ids is part of the serialized array, so the same ids in
            // a different order form another operation string and get a new key.
            var idempotencyKey = _idempotencyKeys.GetOrAdd(operation, _ => Guid.NewGuid().ToString());
            // operation is passed along so Execute can drop the key once a reply arrives.
            return Execute<HoldResponse>(() => new RestRequest("/esp/holds", Method.Post)
                .AddJsonBody(new HoldRequest
                {
                    OrderRef = orderRef,
                    IdempotencyKey = idempotencyKey,
                    LocationId = locationId,
                    LocationName = locationName,
                    Amount = amount,
                    Items = certificateIds.Select(id => new HoldItem { CertificateId = id }).ToList()
                }, "application/json"), operation);
        }

        public RestResponse<CaptureResponse> Capture(string orderRef, string locationId, string locationName)
        {
            // The leading tag separates operation types in the shared dictionary, so a capture and
            // a release for the same order never share a key.
            var operation = JsonConvert.SerializeObject(new object[] { "captures", orderRef, locationId, locationName });
            var idempotencyKey = _idempotencyKeys.GetOrAdd(operation, _ => Guid.NewGuid().ToString());
            return Execute<CaptureResponse>(() => new RestRequest("/esp/captures", Method.Post)
                .AddJsonBody(new CaptureRequest
                {
                    OrderRef = orderRef,
                    IdempotencyKey = idempotencyKey,
                    LocationId = locationId,
                    LocationName = locationName
                }, "application/json"), operation);
        }

        /// <summary>
        /// Returns the reply as raw JSON, since no typed model is used for it.
        /// </summary>
        public RestResponse<JToken> Release(string orderRef)
        {
            var operation = JsonConvert.SerializeObject(new object[] { "releases", orderRef });
            var idempotencyKey = _idempotencyKeys.GetOrAdd(operation, _ => Guid.NewGuid().ToString());
            return Execute<JToken>(() => new RestRequest("/esp/releases", Method.Post)
                .AddJsonBody(new ReleaseRequest
                {
                    OrderRef = orderRef,
                    IdempotencyKey = idempotencyKey
                }, "application/json"), operation);
        }

        public RestResponse<RefundResponse> Refund(string orderRef)
        {
            // Only order_ref and the key are set here. The transaction id, check ref and amount
            // stay null and are left out of the body.
            var operation = JsonConvert.SerializeObject(new object[] { "refund", orderRef });
            var idempotencyKey = _idempotencyKeys.GetOrAdd(operation, _ => Guid.NewGuid().ToString());
            return Execute<RefundResponse>(() => new RestRequest("/esp/refund", Method.Post)
                .AddJsonBody(new RefundRequest
                {
                    OrderRef = orderRef,
                    IdempotencyKey = idempotencyKey
                }, "application/json"), operation);
        }

        private RestResponse<T> Execute<T>(Func<RestRequest> createRequest, string operation = null)
        {
            try
            {
                // GetAuth runs on every call. It usually returns the cached token and only calls
                // /auth/token on a miss.
                var auth = GetAuth();
                if (!auth.IsSuccessful)
                {
                    // Returns the auth failure as a response of type T, so the caller sees why
                    // nothing was sent. The idempotency key stays stored because no request
                    // reached the server.
                    return RestResponse<T>.FromResponse(auth);
                }

                var request = createRequest();
                request.AddHeader("Authorization", "Bearer " + auth.Data.AccessToken);
                using (var restClient = GetClient())
                {
                    var response = restClient.Execute<T>(request, _logger);
                    // Any reply settles the operation, so its key is dropped; without one (a
                    // timeout) the key stays for the retry.
                    if (operation != null && response.StatusCode != 0)
                    {
                        _idempotencyKeys.TryRemove(operation, out _);
                    }

                    // A 401 means the cached token was rejected. Evicting it makes the next call
                    // fetch a new one, but this response is still returned as it is, with no
                    // retry.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        _cache.Remove(_authKey);
                    }

                    return response;
                }
            }
            catch (Exception exception)
            {
                // An exception raised before the reply leaves any idempotency key in place, so a
                // retry with the same arguments reuses it.
                return new RestResponse<T>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }

        /// <summary>
        /// Builds a new client for each request, and each caller disposes it in a using block. The
        /// timeout is 5 seconds and redirects are not followed, so a redirect reply is returned as
        /// it is. Newtonsoft serialization makes the JsonProperty names apply to both request
        /// bodies and replies.
        /// </summary>
        private RestClient GetClient()
        {
            var clientOptions = new RestClientOptions
            {
                BaseUrl = new Uri(_config.Server),
                MaxTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds,
                FollowRedirects = false
            };

            var client = new RestClient(clientOptions);
            client.UseNewtonsoftJson();
            return client;
        }
    }
}
