/*
 * Runs a blocking HTTP loop that maps each request path below the listen prefix to a gateway call.
 * The pay route redirects to the address the gateway forwards to. The refund route runs only when
 * the gateway implements IRefundGateway, and every other path goes to HandleCallback. Progress and
 * errors are written through Trace. An exception while serving one request becomes a 500, so the
 * loop goes on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;

using ACL.Net;

namespace Payment
{
    /// <summary>
    /// Serves a gateway over HTTP for trying it out: starts payments and refunds from the query
    /// string, and hands every other path to the gateway's callback.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Serves until the process ends; listen is an HttpListener prefix ending in '/', by
        /// default http://localhost:8080/.
        /// </summary>
        public static HttpListener TestListen(string listen, IGateway gateway)
        {
            listen ??= "http://localhost:8080/";
            // Set before listening starts, so transactions from the very first callback are
            // traced.
            gateway.OnTransaction = info => Trace.WriteLine("transaction " + Describe(info));

            var listener = new HttpListener();
            listener.Prefixes.Add(listen);
            listener.Start();
            Trace.WriteLine($"gateway {gateway.Name} active:{gateway.Active} methods:{string.Join(",", gateway.PaymentMethods)} listening on {listen}");

            // The path of each route is taken below the prefix's own path.
            var root = listen.Substring(listen.IndexOf('/', listen.IndexOf("//", StringComparison.Ordinal) + 2));
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                try
                {
                    var path = context.Request.Url.AbsolutePath;
                    // A path outside root keeps its leading '/', so it matches no route and goes
                    // to the callback. The same happens to a route written with different case.
                    var route = path.StartsWith(root, StringComparison.Ordinal) ? path.Substring(root.Length) : path;
                    Serve(context, route, listen, gateway);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"error serving {context.Request.Url}: {ex}");
                    // If Answer had already closed the response before the failure, this second
                    // Answer throws too. That is only traced, which keeps the loop alive.
                    try
                    {
                        Answer(context, 500, ex.Message);
                    }
                    catch (Exception gone)
                    {
                        Trace.WriteLine("no answer sent: " + gone.Message);
                    }
                }
            }
            return listener;
        }

        static void Serve(HttpListenerContext context, string route, string listen, IGateway gateway)
        {
            var query = context.Request.QueryString;
            switch (route)
            {
                // Must stay above the plain pay case, or an inactive gateway would be asked to
                // start payments.
                case "pay" when !gateway.Active:
                    Answer(context, 503, $"gateway {gateway.Name} is not active");
                    break;
                case "pay":
                    // A missing amount reads as 0, and a malformed one throws and is answered with
                    // 500. The invariant culture reads "12.50" as 12.50 everywhere. The callback
                    // address is the prefix plus "callback", which no route takes.
                    var payment = new StartPaymentRequest
                    {
                        IdPayment = Guid.NewGuid().ToString("N"),
                        Info = new PaymentInfo
                        {
                            Amount = decimal.Parse(query["amount"] ?? "0", CultureInfo.InvariantCulture),
                            Description = query["description"],
                            FirstName = query["firstName"],
                            LastName = query["lastName"],
                            Street = query["street"],
                            ZipCode = query["zip"],
                            City = query["city"],
                            State = query["state"],
                            Country = query["country"]
                        },
                        CallbackUrl = listen + "callback",
                        ReturnUrl = query["return"] ?? listen
                    };
                    // The answer depends on the gateway calling request.Forward, because
                    // ForwardUrl becomes both the Location and the body. If it stays null,
                    // Encoding.GetBytes throws and the loop answers 500.
                    gateway.StartPayment(payment);
                    Answer(context, 302, payment.ForwardUrl, payment.ForwardUrl);
                    break;
                // Without IRefundGateway the guard fails and the request falls through to the
                // callback. There is no void route, so /void goes there too.
                case "refund" when gateway is IRefundGateway refunds:
                    var result = refunds.StartRefund(new StartRefundRequest
                    {
                        IdPayment = Guid.NewGuid().ToString("N"),
                        Info = new TransactionInfo
                        {
                            OriginalTransactionID = query["transaction"],
                            Amount = decimal.Parse(query["amount"] ?? "0", CultureInfo.InvariantCulture),
                            Currency = query["currency"]
                        }
                    });
                    // A success gives 200 with its fields, for example "TransactionID=7
                    // Amount=5.00 Currency=USD" followed by its message. Every other RefundResult
                    // is cast to RefundFailed, so a result of any third kind throws
                    // InvalidCastException and becomes a 500.
                    if (result is RefundSuccess success)
                        Answer(context, 200, string.Create(CultureInfo.InvariantCulture, $"TransactionID={success.TransactionID} Amount={success.Amount} Currency={success.Currency} {success.Message}"));
                    else
                        Answer(context, 502, ((RefundFailed)result).Message);
                    break;
                default:
                    // The status is always 200, with the gateway's own content type rather than
                    // text/plain.
                    var response = gateway.HandleCallback(new HttpRequest(context.Request));
                    Answer(context, 200, response.Content, contentType: response.ContentType);
                    break;
            }
        }

        /// <summary>
        /// One line of a transaction's fields.
        /// </summary>
        static string Describe(TransactionInfo info) => string.Create(CultureInfo.InvariantCulture,
            $"ID={info.ID} TransactionID={info.TransactionID} OriginalTransactionID={info.OriginalTransactionID} State={info.State} Amount={info.Amount} Currency={info.Currency} Details={info.Details}");

        static void Answer(HttpListenerContext context, int status, string text, string location = null, string contentType = "text/plain; charset=utf-8")
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            if (location != null)
            {
                response.RedirectLocation = location;
            }
            var body = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
            response.Close();
        }
    }
}
