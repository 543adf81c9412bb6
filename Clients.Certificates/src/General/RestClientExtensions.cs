using RestSharp;
using Serilog;

namespace Clients.General.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Runs the request synchronously and logs its method, resource and status. The resource
        /// carries no query parameters, so tokens and secrets stay out of the log. The response
        /// comes back unchanged.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = RestClientSyncExtensions.Execute<T>(client, request);
            if (response.IsSuccessful)
            {
                logger.Information("{Method} {Resource}: {StatusCode}", request.Method, request.Resource, response.StatusCode);
            }
            else
            {
                logger.Error(response.ErrorException, "{Method} {Resource} failed: {StatusCode} {ErrorMessage}",
                    request.Method, request.Resource, response.StatusCode, response.ErrorMessage);
            }

            return response;
        }
    }
}
