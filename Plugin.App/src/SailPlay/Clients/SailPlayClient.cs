/*
 * Queries the loyalty service for a guest or a promo code. Both public methods build a GET request
 * with their own query parameter and hand it to Execute. Execute appends the token and store
 * department from SailPlayConfig and runs the request against the configured server.
 */
using System;
using Clients.General.Extensions;
using Clients.SailPlay.Models;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Clients.SailPlay.Clients
{
    /// <summary>
    /// Like CertificatesClient: failures come back inside the RestResponse, and every request
    /// uses a new RestClient.
    /// </summary>
    public class SailPlayClient
    {
        private readonly SailPlayConfig _config;
        private readonly ILogger _logger;

        public SailPlayClient(SailPlayConfig config, ILogger logger)
        {
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// parameterName picks the lookup key; SailPlayUserService passes origin_user_id for a card
        /// and user_phone for a phone.
        /// </summary>
        public RestResponse<UserData> GetUserInfo(string parameterName, string value)
        {
            return Execute<UserData>(new RestRequest("/api/v2/users/info/", Method.Get)
                .AddQueryParameter(parameterName, value));
        }

        /// <summary>
        /// Kept as a raw JToken because OrderPromocodeService reads only its status and is_active
        /// fields.
        /// </summary>
        public RestResponse<JToken> GetPromocode(string code)
        {
            return Execute<JToken>(new RestRequest("/api/v2/promocodes/info/", Method.Get)
                .AddQueryParameter("code", code));
        }

        private RestResponse<T> Execute<T>(RestRequest request)
        {
            try
            {
                request.AddQueryParameter("token", _config.Token)
                    .AddQueryParameter("store_department_id", _config.StoreDepartmentId);
                var clientOptions = new RestClientOptions
                {
                    BaseUrl = new Uri(_config.Server),
                    MaxTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds
                };
                using (var restClient = new RestClient(clientOptions))
                {
                    restClient.UseNewtonsoftJson();
                    return restClient.Execute<T>(request, _logger);
                }
            }
            catch (Exception exception)
            {
                // Exceptions, such as a missing or malformed Server address, become a response
                // with no status code, so callers see IsSuccessful false and read ErrorMessage
                // instead of catching.
                return new RestResponse<T>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
        }
    }
}
