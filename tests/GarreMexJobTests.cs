using System.Net;
using System.Text.RegularExpressions;
using AuthorizeNet.Api.Contracts.V1;
using GarreMex.Payment.AuthorizeDotNet;
using Xunit;

namespace Tests;

/// <summary>
/// Each job of the GarreMex program, through its host, against the sandbox stand-in.
/// </summary>
public class GarreMexJobTests
{
    /// <summary>
    /// The same login, key and signature key that Hosts gives the sandbox and the host. Reading
    /// Hosts.Login runs Hosts' static constructor, which starts the sandbox and sets
    /// AUTHORIZENET_SANDBOX_URL before any Gateway call here.
    /// </summary>
    static readonly Config Account = new() { ApiLogin = Hosts.Login, ApiKey = Hosts.Key, SignatureKey = Hosts.SignatureKey, Sandbox = true };

    /// <summary>
    /// A captured card payment, made as the gateway's own test does.
    /// </summary>
    static string Charge(decimal amount)
        => ((createTransactionResponse)Gateway.AuthorizeAndCaptureTest(Account, amount)!).transactionResponse.transId;

    /// <summary>
    /// merchantReferenceId carries the payment id that the log lines are looked up by. The
    /// payload's avsResponse is "from-payload", but the test below expects "AVS = P", so the logged
    /// AVS does not come from this payload.
    /// </summary>
    static string Notification(string eventType, string transId, string paymentId)
        => $$$"""{"notificationId":"{{{Guid.NewGuid()}}}","eventType":"{{{eventType}}}","payload":{"responseCode":1,"avsResponse":"from-payload","authAmount":12.50,"entityName":"transaction","id":"{{{transId}}}","merchantReferenceId":"{{{paymentId}}}"}}""";

    [Fact]
    public void PayForwardsToTheFormWhoseTokenTheSandboxPageCharges()
    {
        var pay = Hosts.Get(Hosts.GarreMex + "pay?amount=12.50&invoice=INV-7&description=Tacos&street=Calle%201&zip=06000");

        Assert.Equal(HttpStatusCode.Redirect, pay.StatusCode);
        // The Location has the form <host>callback?tpl=N&token=T; the groups capture the base, N
        // and the URL-encoded token.
        var forward = Regex.Match(pay.Headers.Location!.ToString(), @"^(.*)\?tpl=(\d+)&token=(.+)$");
        Assert.Equal(Hosts.GarreMex + "callback", forward.Groups[1].Value);
        var token = WebUtility.UrlDecode(forward.Groups[3].Value);
        Assert.Equal(token.Length, int.Parse(forward.Groups[2].Value));
        Assert.Contains($"value=\"{WebUtility.HtmlEncode(token)}\"", Hosts.Get(pay.Headers.Location.ToString()).Text());

        // The charge happens on the sandbox page, yet the amount and invoice given to pay reach
        // the transaction through the hosted page request.
        var transaction = Gateway.GetTransactionDetails(Account, Hosts.PayOnSandboxPage(token))!.transaction;
        Assert.Equal(12.50m, transaction.authAmount);
        Assert.Equal("INV-7", transaction.order.invoiceNumber);

        // The sandbox refuses an amount of 0 with E00013, and the host passes that on as 502 with
        // the sandbox's text.
        var refused = Hosts.Get(Hosts.GarreMex + "pay?amount=0&invoice=INV-8");
        Assert.Equal(HttpStatusCode.BadGateway, refused.StatusCode);
        Assert.Contains("amount must be greater than 0", refused.Text());
    }

    [Fact]
    public void SignedNotificationsReachOnTransactionWithTheTransactionsDetails()
    {
        var transId = Charge(12.50m);

        Assert.Equal("ok", Hosts.Notify(Hosts.GarreMex + "callback", Notification("net.authorize.payment.authcapture.created", transId, "captured-" + transId)).Text());
        // The trailing space keeps, for example, "captured-1" from matching a line for
        // "captured-12".
        var captured = Hosts.Log.WaitFor($"transaction ID=captured-{transId} ");
        Assert.NotNull(captured);
        Assert.Contains($"TransactionID={transId} ", captured);
        Assert.Contains("State=Captured", captured);
        Assert.Contains("CardNumberLastDigits = XXXX1111", captured);
        Assert.Contains("CardCompany = Visa", captured);
        Assert.Contains("AVS = P, CAVV = 2", captured);

        // Same transaction, different event; the "held-" prefix keeps WaitFor from finding the
        // earlier captured line.
        Hosts.Notify(Hosts.GarreMex + "callback", Notification("net.authorize.payment.fraud.held", transId, "held-" + transId));
        Assert.Contains("State=PendingReview", Hosts.Log.WaitFor($"transaction ID=held-{transId} "));
    }

    [Fact]
    public void NotificationOfUnknownEventReachesNoOnTransaction()
    {
        var transId = Charge(3m);

        Hosts.Notify(Hosts.GarreMex + "callback", Notification("net.authorize.payment.unknown", transId, "unknown-" + transId));

        Assert.NotNull(Hosts.Log.WaitFor("could not map authorize event type net.authorize.payment.unknown"));
        // Any does not wait, so it only proves the line was absent once the mapping failure had
        // been logged.
        Assert.False(Hosts.Log.Any($"transaction ID=unknown-{transId} "));
    }

    [Fact]
    public void VoidVoidsACaptureOnce()
    {
        var transId = Charge(7m);

        var voided = Hosts.Get(Hosts.GarreMex + $"void?transaction={transId}&id=P-{transId}&reason=R");
        Assert.Equal(HttpStatusCode.OK, voided.StatusCode);
        Assert.StartsWith($"ID=P-{transId} TransactionID={transId} ", voided.Text());
        Assert.Contains("State=Voided", voided.Text());

        Assert.Equal(HttpStatusCode.BadGateway, Hosts.Get(Hosts.GarreMex + $"void?transaction={transId}&id=P-{transId}&reason=R").StatusCode);
    }

    [Fact]
    public void RefundOfASettledCaptureGoesBackToItsCard()
    {
        var transId = Charge(12.50m);
        // Only a settled capture can be refunded. After 10 of 12.50 comes back, 2.50 is left, so
        // the refund of 3 below is refused.
        Hosts.Settle();

        var refund = Hosts.Get(Hosts.GarreMex + $"refund?transaction={transId}&amount=10&id=P&reason=broken&currency=USD");
        Assert.Equal(HttpStatusCode.OK, refund.StatusCode);
        Assert.Contains($"OriginalTransactionID={transId} Type=Refund State=Captured Amount=10 Currency=USD Reason=broken", refund.Text());

        var tooMuch = Hosts.Get(Hosts.GarreMex + $"refund?transaction={transId}&amount=3&id=P&reason=broken&currency=USD");
        Assert.Equal(HttpStatusCode.BadGateway, tooMuch.StatusCode);

        // With no transaction given, the host refuses the refund itself, before calling the
        // sandbox.
        var none = Hosts.Get(Hosts.GarreMex + "refund?amount=10");
        Assert.Equal(HttpStatusCode.BadGateway, none.StatusCode);
        Assert.Equal("no transactionID given for refund", none.Text());
    }

    [Fact]
    public void DiagnosticsReturnTheSandboxesAnswers()
    {
        var merchant = Gateway.GetMerchantDetails(Account)!;
        Assert.Equal(messageTypeEnum.Ok, merchant.messages.resultCode);
        Assert.Equal(Hosts.Login, merchant.merchantName);

        var charged = (createTransactionResponse)Gateway.AuthorizeAndCaptureTest(Account, 5m, capture: false)!;
        Assert.Equal("1", charged.transactionResponse.responseCode);
        var details = Gateway.GetTransactionDetails(Account, charged.transactionResponse.transId)!.transaction;
        Assert.Equal("authorizedPendingCapture", details.transactionStatus);
        Assert.Null(Gateway.GetTransactionDetails(Account, "no such transaction"));

        var wrongKey = Gateway.GetMerchantDetails(new Config { ApiLogin = Hosts.Login, ApiKey = "wrong", Sandbox = true })!;
        Assert.Equal(messageTypeEnum.Error, wrongKey.messages.resultCode);
        Assert.Equal("E00007", wrongKey.messages.message[0].code);
    }
}
