// Stand-in for Authorize.Net's sandbox, which can't be reached here: it plays the API
// (xml/v1/request.api), the hosted payment page (payment/payment) and the daily settlement batch
// (settle) on this machine, keeping its transactions in memory. It sends no webhooks.
// Start: dotnet run --project stubs/AuthorizeNetSandbox -- listen=http://127.0.0.1:5001/ ApiLogin=a ApiKey=b
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using ACL.Sys;
using AuthorizeNet.Api.Contracts.V1;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AuthorizeNetSandbox;

class Program
{
    static void Main(string[] args)
    {
        Trace.Listeners.Add(new ConsoleTraceListener());
        var arguments = new AppArguments(args);
        new Sandbox(arguments["ApiLogin"], arguments["ApiKey"]).Listen(arguments["listen"] ?? "http://127.0.0.1:5001/");
    }
}

/// <summary>
/// One merchant account of the sandbox, answering one request at a time.
/// </summary>
class Sandbox(string? login, string? key)
{
    /// <summary>
    /// A transaction with what the sandbox keeps beside its details.
    /// </summary>
    class Kept(transactionDetailsType details, string cardNumber, string authCode)
    {
        public transactionDetailsType Details { get; } = details;
        public string CardNumber { get; } = cardNumber;
        public string AuthCode { get; } = authCode;
        public decimal Refunded { get; set; }
    }

    /// <summary>
    /// What a hosted payment page token stands for until the page charges it.
    /// </summary>
    record HostedPage(transactionRequestType Request, string? ReturnUrl);

    readonly Dictionary<string, Kept> transactions = [];
    readonly Dictionary<string, HostedPage> pages = [];
    int lastId;

    public void Listen(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Trace.WriteLine($"Authorize.Net sandbox stand-in for {login} listening on {prefix}");
        var root = new Uri(prefix).AbsolutePath;
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var (status, type, text) = context.Request.Url!.AbsolutePath[root.Length..] switch
                {
                    "xml/v1/request.api" => (200, "application/json", Api(body)),
                    "payment/payment" => PaymentPage(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(body)),
                    "settle" => (200, "text/plain", Settle()),
                    _ => (404, "text/plain", "not found")
                };
                Answer(context, status, type, text);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                try
                {
                    Answer(context, 500, "text/plain", ex.Message);
                }
                catch (Exception gone)
                {
                    Trace.WriteLine("no answer sent: " + gone.Message);
                }
            }
        }
    }

    static void Answer(HttpListenerContext context, int status, string type, string text)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type + "; charset=utf-8";
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(text));
        context.Response.Close();
    }

    /// <summary>
    /// Answers <c>{"&lt;request class name&gt;": request}</c> with the matching response, echoing refId.
    /// </summary>
    string Api(string body)
    {
        var request = JObject.Parse(body).Properties().First();
        var common = request.Value.ToObject<ANetApiRequest>()!;
        var auth = common.merchantAuthentication;
        var answer = auth == null || auth.name != login || auth.Item != key
            ? Error("E00007", "User authentication failed due to invalid authentication values.")
            : request.Name switch
            {
                "getMerchantDetailsRequest" => Ok(new getMerchantDetailsResponse
                {
                    merchantName = login,
                    gatewayId = "sandbox-" + login,
                    processors = [new processorType { name = "Sandbox stand-in" }]
                }),
                "getHostedPaymentPageRequest" => HostedPaymentPage(request.Value.ToObject<getHostedPaymentPageRequest>()!),
                "getTransactionDetailsRequest" => TransactionDetails(request.Value.ToObject<getTransactionDetailsRequest>()!.transId),
                "createTransactionRequest" => CreateTransaction(request.Value.ToObject<createTransactionRequest>()!.transactionRequest),
                _ => Error("E00003", "Unknown request " + request.Name)
            };
        answer.refId = common.refId;
        return JsonConvert.SerializeObject(answer, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    }

    static messagesType Messages(messageTypeEnum result, string code, string text)
        => new() { resultCode = result, message = [new messagesTypeMessage { code = code, text = text }] };

    static T Ok<T>(T answer) where T : ANetApiResponse
    {
        answer.messages = Messages(messageTypeEnum.Ok, "I00001", "Successful.");
        return answer;
    }

    static ANetApiResponse Error(string code, string text) => new() { messages = Messages(messageTypeEnum.Error, code, text) };

    ANetApiResponse HostedPaymentPage(getHostedPaymentPageRequest request)
    {
        if (request.transactionRequest?.amount is not > 0)
            return Error("E00013", "Transaction amount must be greater than 0.");
        var returnOptions = request.hostedPaymentSettings?.FirstOrDefault(s => s.settingName == nameof(settingNameEnum.hostedPaymentReturnOptions));
        var returnUrl = returnOptions == null ? null : (string?)JObject.Parse(returnOptions.settingValue)["url"];
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
        pages[token] = new HostedPage(request.transactionRequest, returnUrl);
        return Ok(new getHostedPaymentPageResponse { token = token });
    }

    ANetApiResponse TransactionDetails(string transId)
        => transactions.TryGetValue(transId ?? "", out var kept)
            ? Ok(new getTransactionDetailsResponse { transaction = kept.Details })
            : Error("E00040", "The record cannot be found.");

    createTransactionResponse CreateTransaction(transactionRequestType request)
    {
        // An unknown transactionType throws here and becomes a 500 from Listen, where the real API
        // answers with an error message in a normal response.
        var type = Enum.Parse<transactionTypeEnum>(request.transactionType);
        if (type is transactionTypeEnum.authCaptureTransaction or transactionTypeEnum.authOnlyTransaction)
        {
            // Any card number is approved here and expirationDate is never read. The real gateway
            // declines invalid card numbers and expired cards.
            var card = (creditCardType)request.payment.Item;
            var captured = type == transactionTypeEnum.authCaptureTransaction;
            return Approved(Keep(request, card.cardNumber, captured ? transactionStatusEnum.capturedPendingSettlement : transactionStatusEnum.authorizedPendingCapture,
                captured ? request.amount : 0, Avs(request.billTo)));
        }

        if (!transactions.TryGetValue(request.refTransId ?? "", out var original))
            return Refused("16", "The transaction cannot be found.");
        var status = Enum.Parse<transactionStatusEnum>(original.Details.transactionStatus);

        if (type == transactionTypeEnum.voidTransaction)
        {
            if (status is not (transactionStatusEnum.capturedPendingSettlement or transactionStatusEnum.authorizedPendingCapture))
                return Refused("54", "The referenced transaction does not meet the criteria for issuing a credit.");
            original.Details.transactionStatus = nameof(transactionStatusEnum.voided);
            return Approved(original);
        }

        // A refund goes back to the card that paid, for at most what is left of what settled.
        var cardNumber = (request.payment?.Item as creditCardType)?.cardNumber ?? "";
        if (status != transactionStatusEnum.settledSuccessfully || cardNumber.Length < 4 || !original.CardNumber.EndsWith(cardNumber[^4..])
            || request.amount <= 0 || request.amount > original.Details.settleAmount - original.Refunded)
            return Refused("54", "The referenced transaction does not meet the criteria for issuing a credit.");
        original.Refunded += request.amount;
        return Approved(Keep(request, original.CardNumber, transactionStatusEnum.refundPendingSettlement, request.amount, null));
    }

    Kept Keep(transactionRequestType request, string cardNumber, transactionStatusEnum status, decimal settleAmount, string? avs)
    {
        var kept = new Kept(new transactionDetailsType
        {
            transId = (++lastId).ToString(),
            refTransId = request.refTransId,
            transactionType = request.transactionType,
            transactionStatus = status.ToString(),
            authAmount = request.amount,
            settleAmount = settleAmount,
            order = request.order,
            payment = new paymentType
            {
                Item = new creditCardMaskedType { cardNumber = "XXXX" + cardNumber[^4..], expirationDate = "XXXX", cardType = CardType(cardNumber) }
            },
            AVSResponse = avs,
            CAVVResponse = avs == null ? null : CardType(cardNumber) == "Visa" ? "2" : ""
        }, cardNumber, RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 6));
        transactions[kept.Details.transId] = kept;
        return kept;
    }

    static string CardType(string cardNumber) => cardNumber[0] switch
    {
        '3' => "AmericanExpress",
        '4' => "Visa",
        '5' => "MasterCard",
        '6' => "Discover",
        _ => "Unknown"
    };

    /// <summary>
    /// The address check's result from what the billing address holds: Y street and zip, A street
    /// only, Z zip only, P no address to check.
    /// </summary>
    static string Avs(customerAddressType? billTo) => (string.IsNullOrEmpty(billTo?.address), string.IsNullOrEmpty(billTo?.zip)) switch
    {
        (false, false) => "Y",
        (false, true) => "A",
        (true, false) => "Z",
        _ => "P"
    };

    static createTransactionResponse Approved(Kept kept) => Ok(new createTransactionResponse
    {
        transactionResponse = new transactionResponse
        {
            responseCode = "1",
            transId = kept.Details.transId,
            authCode = kept.AuthCode,
            messages = [new transactionResponseMessage { code = "1", description = "This transaction has been approved." }]
        }
    });

    static createTransactionResponse Refused(string errorCode, string errorText) => new()
    {
        messages = Messages(messageTypeEnum.Error, "E00027", "The transaction was unsuccessful."),
        transactionResponse = new transactionResponse
        {
            responseCode = "3",
            errors = [new transactionResponseError { errorCode = errorCode, errorText = errorText }]
        }
    };

    /// <summary>
    /// The hosted payment page: the card form for a token, then the charge and its receipt.
    /// </summary>
    (int, string, string) PaymentPage(string action, System.Collections.Specialized.NameValueCollection form)
    {
        var token = form["token"] ?? "";
        if (!pages.TryGetValue(token, out var page))
            return (400, "text/plain", "unknown token");
        var html = (string text) => WebUtility.HtmlEncode(text);
        var request = page.Request;

        // The real hosted page takes its fields and look from the request's settings. This one
        // uses no setting but the return URL and asks only for a card number and an expiry.
        if (form["cardNumber"] is not { Length: >= 4 } cardNumber)
            return (200, "text/html", $"""
                <!DOCTYPE html>
                <html><body>
                <h1>Pay {html(request.amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))}</h1>
                <p>{html(request.order?.description ?? "")}</p>
                <form method="post" action="{html(action)}">
                <input type="hidden" name="token" value="{html(token)}" />
                <label>Card number <input name="cardNumber" /></label>
                <label>Expiry (MMYY) <input name="expirationDate" /></label>
                <input type="submit" value="Pay" />
                </form>
                </body></html>
                """);

        var charge = CreateTransaction(new transactionRequestType
        {
            transactionType = nameof(transactionTypeEnum.authCaptureTransaction),
            amount = request.amount,
            order = request.order,
            billTo = request.billTo,
            payment = new paymentType { Item = new creditCardType { cardNumber = cardNumber, expirationDate = form["expirationDate"] } }
        });
        pages.Remove(token);
        var transId = charge.transactionResponse.transId;
        var link = page.ReturnUrl == null ? "" : $"<a href=\"{html(page.ReturnUrl)}\">Continue</a>";
        return (200, "text/html", $"<!DOCTYPE html>\n<html><body>\n<h1>Receipt</h1>\n<p>Transaction <span id=\"transId\">{transId}</span> approved.</p>\n{link}\n</body></html>");
    }

    /// <summary>
    /// The daily batch: pending captures and refunds settle.
    /// </summary>
    string Settle()
    {
        var settled = 0;
        // Nothing settles until /settle is posted, whereas the real sandbox settles once a day on
        // its own.
        foreach (var details in transactions.Values.Select(kept => kept.Details))
        {
            if (details.transactionStatus == nameof(transactionStatusEnum.capturedPendingSettlement))
                details.transactionStatus = nameof(transactionStatusEnum.settledSuccessfully);
            else if (details.transactionStatus == nameof(transactionStatusEnum.refundPendingSettlement))
                details.transactionStatus = nameof(transactionStatusEnum.refundSettledSuccessfully);
            else continue;
            settled++;
        }
        return $"settled {settled} transactions";
    }
}
