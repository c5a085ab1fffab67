/*
 * Runs a blocking HTTP loop that maps each request path below the listen prefix to a gateway call.
 * The pay route builds a payment from the query string. The void and refund routes run only when
 * the gateway implements the matching interface, and every other path goes to HandleCallback. Each
 * outcome becomes a status code written by Answer. An exception while serving one request becomes
 * a 500, so the loop goes on to the next request.
 */
using System.Globalization;
using System.Net;
using System.Text;
using ACL.Logging;
using ACL.Net;

namespace GarreMex.Payment;

/// <summary>
/// Serves a gateway over HTTP for trying it out: starts payments, voids and refunds from the query
/// string, and hands every other path to the gateway's callback.
/// </summary>
public static class PaymentEngine
{
    /// <summary>
    /// Serves until the process ends; listen is an HttpListener prefix ending in '/', by default
    /// http://localhost:8080/.
    /// </summary>
    public static HttpListener TestListen(string? listen, IGateway gateway)
    {
        listen ??= "http://localhost:8080/";
        // Set before listening starts, so transactions reported by the very first callback are
        // logged.
        gateway.OnTransaction = info => Log.Info("transaction " + Describe(info));

        var listener = new HttpListener();
        listener.Prefixes.Add(listen);
        listener.Start();
        Log.Info($"gateway {gateway.Name} active:{gateway.Active} methods:{string.Join(",", gateway.PaymentMethods)} listening on {listen}");

        // The path of each route is taken below the prefix's own path.
        var root = listen[listen.IndexOf('/', listen.IndexOf("//", StringComparison.Ordinal) + 2)..];
        while (listener.IsListening)
        {
            var context = listener.GetContext();
            try
            {
                var path = context.Request.Url!.AbsolutePath;
                // A path outside root keeps its leading '/', so it matches no route and goes to
                // the callback. Routes also compare case-sensitively, so /Pay goes to the callback
                // too.
                var route = path.StartsWith(root, StringComparison.Ordinal) ? path[root.Length..] : path;
                Serve(context, route, listen, gateway);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "error serving " + context.Request.Url);
                try
                {
                    // The failure may come after Answer has already closed the response, and then
                    // this second Answer throws as well. That is only logged, so the loop
                    // survives.
                    Answer(context, 500, ex.Message);
                }
                catch (Exception gone)
                {
                    Log.Warning("no answer sent: " + gone.Message);
                }
            }
        }
        return listener;
    }

    private static void Serve(HttpListenerContext context, string route, string listen, IGateway gateway)
    {
        var query = context.Request.QueryString;
        switch (route)
        {
            // Must stay above the plain pay case, or an inactive gateway would be asked to start
            // payments.
            case "pay" when !gateway.Active:
                Answer(context, 503, $"gateway {gateway.Name} is not active");
                break;
            case "pay":
                // A missing amount reads as 0, and a malformed one throws, which is answered with
                // 500. The invariant culture reads "12.50" as 12.50 on any machine. The callback
                // address is the prefix plus "callback", a path that no route takes.
                var payment = new StartPaymentRequest
                {
                    IdPayment = Guid.NewGuid().ToString("N"),
                    Info = new PaymentInfo
                    {
                        Amount = decimal.Parse(query["amount"] ?? "0", CultureInfo.InvariantCulture),
                        InvoiceNumber = query["invoice"],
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
                var started = gateway.StartPayment(payment);
                // A failure gives 502. If the gateway called Forward, a 302 sends the customer on
                // to that address. Any other result shows its record text, such as
                // "TransactionDelegated { }".
                if (started is TransactionFailed failed) Answer(context, 502, failed.Message);
                else if (payment.ForwardUrl != null) Answer(context, 302, payment.ForwardUrl, payment.ForwardUrl);
                else Answer(context, 200, started.ToString());
                break;
            // A gateway without IVoidanceGateway (or IRefundGateway below) fails the guard, so the
            // request reaches the callback instead of being refused.
            case "void" when gateway is IVoidanceGateway voidance:
                AnswerResult(context, voidance.StartVoidance(new StartVoidanceRequest
                {
                    Info = new TransactionInfo { TransactionID = query["transaction"], ID = query["id"], Reason = query["reason"] }
                }));
                break;
            case "refund" when gateway is IRefundGateway refunds:
                AnswerResult(context, refunds.StartRefund(new StartRefundRequest
                {
                    IdPayment = Guid.NewGuid().ToString("N"),
                    Info = new TransactionInfo
                    {
                        OriginalTransactionID = query["transaction"],
                        OriginalID = query["id"],
                        Amount = decimal.Parse(query["amount"] ?? "0", CultureInfo.InvariantCulture),
                        Reason = query["reason"],
                        Currency = query["currency"]
                    }
                }));
                break;
            default:
                var response = gateway.HandleCallback(new HttpRequest(context.Request));
                Answer(context, 200, response.Content, contentType: response.ContentType);
                break;
        }
    }

    private static void AnswerResult(HttpListenerContext context, TransactionResult result)
    {
        if (result is TransactionSucceeded succeeded) Answer(context, 200, $"{Describe(succeeded.Info)} {succeeded.Message}");
        else if (result is TransactionFailed failed) Answer(context, 502, failed.Message);
        else Answer(context, 200, result.ToString());
    }

    /// <summary>
    /// One line of a transaction's fields.
    /// </summary>
    private static string Describe(TransactionInfo info) => string.Create(CultureInfo.InvariantCulture,
        $"ID={info.ID} TransactionID={info.TransactionID} OriginalTransactionID={info.OriginalTransactionID} Type={info.Type} State={info.State} Amount={info.Amount} Currency={info.Currency} Reason={info.Reason} Details={info.Details} Verification={info.Verification}");

    private static void Answer(HttpListenerContext context, int status, string text, string? location = null, string contentType = "text/plain; charset=utf-8")
    {
        var response = context.Response;
        response.StatusCode = status;
        response.ContentType = contentType;
        if (location != null) response.RedirectLocation = location;
        var body = Encoding.UTF8.GetBytes(text);
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
        response.Close();
    }
}
