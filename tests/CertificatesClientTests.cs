/*
 * Tests the certificates client against the local server that the base class starts: token
 * caching, credential failures, guest and code lookups, and the hold, capture, refund and release
 * flow. Each test builds a fresh client through Client, so a token cached in one test never
 * reaches another. Calls within one test share that client's cache and the server's balances. One
 * test swaps the server for a bare listener that withholds a reply, to see which idempotency key
 * the client sends next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Clients.Certificates.Clients;
using Clients.Certificates.Models;
using LazyCache;
using Newtonsoft.Json.Linq;
using Serilog;
using Xunit;

namespace Tests
{
    public class CertificatesClientTests : ServerTest
    {
        private const string Phone = "79991112233";

        /// <summary>
        /// The default secret is the one the tests expect the server to accept, and
        /// FailedTokenRequestReachesTheCaller passes another. A new CachingService per client keeps
        /// its token cache private.
        /// </summary>
        private CertificatesClient Client(string secret = "demo-secret") => new CertificatesClient(
            new CertificatesConfig { Server = Url, TenantSlug = "demo", ClientSecret = secret }, Log.Logger, new CachingService());

        [Fact]
        public void GetAuthCachesOneToken()
        {
            var client = Client();
            var first = client.GetAuth();
            Assert.True(first.IsSuccessful);
            // The second call must be served from the cache, so both calls return the same token.
            Assert.Equal(first.Data.AccessToken, client.GetAuth().Data.AccessToken);
        }

        [Fact]
        public void GetAccessTokenFailsOnWrongOrBlankCredentials()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Client().GetAccessToken("demo", "wrong").StatusCode);
            var blank = Client().GetAccessToken("demo", " ");
            Assert.False(blank.IsSuccessful);
            // Status 0 means no HTTP reply came back; the failure is the client's own
            // InvalidOperationException.
            Assert.Equal((HttpStatusCode)0, blank.StatusCode);
            Assert.IsType<InvalidOperationException>(blank.ErrorException);
        }

        [Fact]
        public void GetGuestCertificatesListsThePhonesCertificates()
        {
            // The leading plus still finds the same guest that other tests look up without it.
            var guest = Client().GetGuestCertificates("+" + Phone).Data;
            Assert.Equal(2, guest.Certificates.Count);
            Assert.Equal(4500m, guest.TotalAvailable);
        }

        [Fact]
        public void GetCertificateByCodeNeedsTheRightCvc()
        {
            var client = Client();
            Assert.Equal(3000m, client.GetCertificateByCode("4000100020003001", "123").Data.Balance);
            // The same card with a wrong CVC is answered as NotFound.
            Assert.Equal(HttpStatusCode.NotFound, client.GetCertificateByCode("4000100020003001", "999").StatusCode);
        }

        [Fact]
        public void HoldCaptureAndRefundMoveTheBalances()
        {
            var client = Client();
            var ids = client.GetGuestCertificates(Phone).Data.Certificates.Select(c => c.Id.ToString()).ToList();

            // The hold takes 3500 of the 4500 on both certificates. The capture is expected to
            // empty the first and leave 1000 on the second, so the available total drops to 1000.
            Assert.Equal(3500m, client.CreateHold(ids, 3500, "order-1", "1", "Hall").Data.TotalHeld);
            var capture = client.Capture("order-1", "1", "Hall").Data;
            Assert.Equal(new[] { 0m, 1000m }, capture.Transactions.Select(t => t.BalanceAfter));
            Assert.Equal(1000m, client.GetGuestCertificates(Phone).Data.TotalAvailable);

            // The refund is expected to put the first certificate back to 3000, which brings the
            // guest's total back to 4500.
            Assert.Equal(3000m, client.Refund("order-1").Data.BalanceAfter);
            Assert.Equal(4500m, client.GetGuestCertificates(Phone).Data.TotalAvailable);
        }

        [Fact]
        public void HoldAskedAgainAfterALostReplyKeepsItsIdempotencyKey()
        {
            // A service that takes the first hold and never answers it, so the client times out.
            Server.Dispose();
            var keys = new List<string>();
            using (var service = new HttpListener())
            {
                // Disposing Server above frees the port, so this listener can bind the same Url
                // the client is configured with.
                service.Prefixes.Add(Url + "/");
                service.Start();
                Task.Run(() =>
                {
                    // Four requests are expected: one token request and three holds. The token is
                    // cached for the whole test, so no second token request arrives.
                    for (var request = 0; request < 4; request++)
                    {
                        var context = service.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var auth = context.Request.Url.AbsolutePath == "/auth/token";
                        if (!auth) keys.Add((string)JObject.Parse(body)["idempotency_key"]);
                        // The first hold's context is never closed, so the client gets no reply
                        // and its call fails. Later holds are answered.
                        if (keys.Count == 1 && !auth) continue;

                        var reply = Encoding.UTF8.GetBytes(auth ? "{\"access_token\":\"t\",\"expires_in\":60}" : "{\"total_held\":1}");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });

                var client = Client();
                var ids = new[] { "1" };
                Assert.False(client.CreateHold(ids, 1, "order-4", "1", "Hall").IsSuccessful);
                Assert.True(client.CreateHold(ids, 1, "order-4", "1", "Hall").IsSuccessful);
                Assert.True(client.CreateHold(ids, 1, "order-4", "1", "Hall").IsSuccessful);
                // The retry after the lost reply reuses the first key, while the hold after a
                // successful one gets a new key.
                Assert.Equal(keys[0], keys[1]);
                Assert.NotEqual(keys[1], keys[2]);
            }
        }

        [Fact]
        public void ReleaseFreesTheHeldAmount()
        {
            var client = Client();
            var ids = client.GetGuestCertificates(Phone).Data.Certificates.Select(c => c.Id.ToString()).ToList();
            Assert.True(client.CreateHold(ids, 4500, "order-2", "1", "Hall").IsSuccessful);
            // With the whole 4500 already held, even a hold of 1 is refused with status 422.
            Assert.Equal(422, (int)client.CreateHold(ids, 1, "order-3", "1", "Hall").StatusCode);

            Assert.True(client.Release("order-2").IsSuccessful);
            Assert.Equal(4500m, client.GetGuestCertificates(Phone).Data.TotalAvailable);
        }

        [Fact]
        public void UnauthorizedDropsTheCachedTokenSoTheNextCallAuthenticatesAgain()
        {
            var client = Client();
            Assert.True(client.GetGuestCertificates(Phone).IsSuccessful);
            Server.Dispose();
            // The test expects the restarted server not to know the token the client cached, so
            // the next call gets 401.
            Server = StartServer();

            Assert.Equal(HttpStatusCode.Unauthorized, client.GetGuestCertificates(Phone).StatusCode);
            // That 401 must have dropped the cached token, so this call authenticates again and
            // succeeds.
            Assert.True(client.GetGuestCertificates(Phone).IsSuccessful);
        }

        [Fact]
        public void FailedTokenRequestReachesTheCaller()
        {
            var response = Client("wrong").GetCertificateByCode("4000100020003001", "123");
            // The token request's 401 is what this certificate call reports.
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.False(response.IsSuccessful);
        }
    }
}
