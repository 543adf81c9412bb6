// Stand-in for the gift-certificate service and for the loyalty service's guest and promo code
// look-ups: one HttpListener with in-memory state seeded from data.json. Every answer is
// computed from that state; nothing is kept after the process ends.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly List<JObject> _holds = new List<JObject>();
        private readonly List<JObject> _transactions = new List<JObject>();

        public StubServer(string prefix, string dataPath)
        {
            _data = JObject.Parse(File.ReadAllText(dataPath));
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            using (new StubServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")))
            {
                Console.WriteLine("Stand-in server listening on " + prefix + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                var status = 200;
                JToken answer;
                try
                {
                    lock (_data) answer = Answer(context.Request);
                }
                catch (Exception error)
                {
                    status = (error as HttpError)?.Status ?? 500;
                    answer = new JObject { ["detail"] = error.Message };
                }

                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JToken Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var query = request.QueryString;
            var body = request.HasEntityBody
                ? JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())
                : new JObject();
            var route = request.HttpMethod + " " + path;

            if (path.StartsWith("/api/v2/")) return Loyalty(path, query);
            if (route == "POST /auth/token") return Token(body);
            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
                throw new HttpError(401, "Not authenticated");

            if (route == "GET /esp/guests/certificates")
            {
                var owned = Certificates().Where(c => Phone((string)c["recipient_phone"]) == Phone(query["phone"])).ToList();
                return new JObject
                {
                    ["total_available"] = owned.Sum(Free),
                    ["certificates"] = new JArray(owned.Select(Describe))
                };
            }

            if (request.HttpMethod == "GET" && path.StartsWith("/esp/certificates/by-code/"))
            {
                var code = Uri.UnescapeDataString(path.Substring("/esp/certificates/by-code/".Length));
                var certificate = Certificates().FirstOrDefault(c => (string)c["code"] == code
                    && ((string)c["cvc"] == null || (string)c["cvc"] == query["cvc"]));
                return Describe(certificate ?? throw new HttpError(404, "Certificate not found"));
            }

            var orderRef = (string)body["order_ref"];
            var orderHolds = _holds.Where(h => (string)h["order_ref"] == orderRef).ToList();
            switch (route)
            {
                case "POST /esp/holds":
                    return Hold(body, orderRef);
                case "POST /esp/captures":
                    var captured = orderHolds.Select(h => Move(h, -(decimal)h["amount"], "capture")).ToList();
                    _holds.RemoveAll(orderHolds.Contains);
                    return new JObject { ["order_ref"] = orderRef, ["transactions"] = new JArray(captured) };
                case "POST /esp/releases":
                    _holds.RemoveAll(orderHolds.Contains);
                    return new JObject { ["order_ref"] = orderRef, ["released"] = orderHolds.Count };
                case "POST /esp/refund":
                    var refunds = _transactions
                        .Where(t => (string)t["order_ref"] == orderRef && (string)t["kind"] == "capture" && !(bool)t["refunded"])
                        .ToList()
                        .Select(t =>
                        {
                            t["refunded"] = true;
                            var refund = Move(t, (decimal)t["amount"], "refund");
                            refund["transaction_id"] = refund["id"];
                            return refund;
                        })
                        .ToList();
                    if (refunds.Count == 0) throw new HttpError(404, "Nothing to refund for this order");
                    // One certificate's refund on top, as the answer describes one; all of them below.
                    var answer = (JObject)refunds[0].DeepClone();
                    answer["refunds"] = new JArray(refunds);
                    return answer;
            }

            throw new HttpError(404, "Not found: " + route);
        }

        private JToken Token(JObject body)
        {
            var tenant = ((JArray)_data["tenants"]).FirstOrDefault(t =>
                (string)t["slug"] == (string)body["tenant_slug"] && (string)t["secret"] == (string)body["client_secret"]);
            if (tenant == null) throw new HttpError(401, "Invalid tenant or secret");
            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 };
        }

        /// <summary>
        /// Spreads the amount over the items' free balances in their order; 422 when they hold
        /// less than the amount.
        /// </summary>
        private JToken Hold(JObject body, string orderRef)
        {
            var left = (decimal)body["amount"];
            var items = body["items"].Select(i => Certificate((string)i["certificate_id"])).ToList();
            if (left <= 0 || items.Contains(null) || items.Sum(Free) < left)
                throw new HttpError(422, "The certificates do not cover the amount");

            foreach (var certificate in items)
            {
                var amount = Math.Min(left, Free(certificate));
                if (amount <= 0) continue;
                left -= amount;
                _holds.Add(new JObject
                {
                    ["id"] = Guid.NewGuid(),
                    ["order_ref"] = orderRef,
                    ["certificate_id"] = certificate["id"],
                    ["amount"] = amount
                });
            }

            var orderHolds = _holds.Where(h => (string)h["order_ref"] == orderRef).ToList();
            return new JObject
            {
                ["hold_ids"] = new JArray(orderHolds.Select(h => h["id"])),
                ["order_ref"] = orderRef,
                ["total_held"] = orderHolds.Sum(h => (decimal)h["amount"])
            };
        }

        /// <summary>
        /// Changes the balance of the hold's or transaction's certificate by the given amount and
        /// records the transaction.
        /// </summary>
        private JObject Move(JToken source, decimal change, string kind)
        {
            var certificate = Certificate((string)source["certificate_id"]);
            certificate["balance"] = (decimal)certificate["balance"] + change;
            var transaction = new JObject
            {
                ["id"] = Guid.NewGuid(),
                ["kind"] = kind,
                ["refunded"] = false,
                ["order_ref"] = source["order_ref"],
                ["certificate_id"] = certificate["id"],
                ["amount"] = Math.Abs(change),
                ["balance_after"] = certificate["balance"]
            };
            _transactions.Add(transaction);
            return transaction;
        }

        private JToken Loyalty(string path, NameValueCollection query)
        {
            var loyalty = _data["loyalty"];
            JToken found = null;
            if ((string)loyalty["token"] != query["token"])
                return new JObject { ["status"] = "error", ["message"] = "Invalid token" };
            if (path == "/api/v2/users/info")
                found = loyalty["users"].FirstOrDefault(u => query["origin_user_id"] != null
                    ? (string)u["origin_user_id"] == query["origin_user_id"]
                    : Phone((string)u["phone"]) == Phone(query["user_phone"]));
            else if (path == "/api/v2/promocodes/info")
                found = loyalty["promocodes"].FirstOrDefault(p => (string)p["code"] == query["code"]);
            if (found == null)
                return new JObject { ["status"] = "error", ["message"] = "Not found" };
            var answer = (JObject)found.DeepClone();
            answer["status"] = "ok";
            return answer;
        }

        private IEnumerable<JObject> Certificates() => _data["certificates"].Cast<JObject>();

        private JObject Certificate(string id) => Certificates().FirstOrDefault(c => (string)c["id"] == id);

        private decimal Free(JObject certificate)
        {
            return (decimal)certificate["balance"] - _holds
                .Where(h => (string)h["certificate_id"] == (string)certificate["id"])
                .Sum(h => (decimal)h["amount"]);
        }

        private static JObject Describe(JObject certificate)
        {
            var code = (string)certificate["code"];
            var answer = (JObject)certificate.DeepClone();
            answer.Remove("code");
            answer.Remove("cvc");
            answer["code_masked"] = "**** " + code.Substring(code.Length - 4);
            answer["has_cvc"] = (string)certificate["cvc"] != null;
            return answer;
        }

        /// <summary>
        /// The last ten digits, so that +7, 7 and 8 forms of one number match.
        /// </summary>
        private static string Phone(string value)
        {
            var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
            return digits.Length > 10 ? digits.Substring(digits.Length - 10) : digits;
        }

        private class HttpError : Exception
        {
            public HttpError(int status, string message) : base(message) => Status = status;
            public int Status { get; }
        }
    }
}
