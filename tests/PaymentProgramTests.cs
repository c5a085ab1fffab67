using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using PaymentConfig = Payment.AuthorizeDotNet.Config;
using PaymentGateway = Payment.AuthorizeDotNet.Gateway;

namespace Tests;

/// <summary>
/// The jobs of the Payment program, through Engine.TestListen as its Main starts it, against the
/// sandbox stand-in.
/// </summary>
public class PaymentProgramTests
{
    /// <summary>
    /// No signature key is set, since this config is used only to read transaction details.
    /// </summary>
    static readonly PaymentConfig Account = new() { ApiLogin = Hosts.Login, ApiKey = Hosts.Key, Sandbox = true };

    static AuthorizeNet.Api.Contracts.V1.transactionDetailsType Details(string transId)
        => PaymentGateway.GetTransactionDetails(Account, transId).transaction;

    [Fact]
    public void PayForwardsToTheFormWithThePaymentIdAsInvoice()
    {
        var pay = Hosts.Get(Hosts.Payment + "pay?amount=8.25");

        Assert.Equal(HttpStatusCode.Redirect, pay.StatusCode);
        var forward = pay.Headers.Location!.ToString();
        Assert.Matches("^" + Regex.Escape(Hosts.Payment) + @"callback\?tpl=\d+&token=", forward);
        Assert.Contains($"action=\"{Hosts.SandboxUrl}/payment/payment\"", Hosts.Get(forward).Text());

        // The invoice the sandbox records is 32 lowercase hex digits, not any invoice given to
        // pay.
        Assert.Matches("^[0-9a-f]{32}$", Details(Hosts.PayThroughPage(Hosts.Payment, 8.25m)).order.invoiceNumber);

        // Unlike GarreMex, this program's answer to a refused pay spells out the sandbox's code
        // and text.
        Assert.Contains("code:E00013 text:Transaction amount must be greater than 0.", Hosts.Get(Hosts.Payment + "pay?amount=0").Text());
    }

    [Fact]
    public void RefundVoidsAWholePendingCaptureAndRefundsASettledOneToItsCard()
    {
        var pending = Hosts.PayThroughPage(Hosts.Payment, 20m);

        // The 20 capture has not settled, so a partial refund of 5 is refused by the program
        // itself. The full 20 is carried out as a void, as the voided status shows.
        var partial = Hosts.Get(Hosts.Payment + $"refund?transaction={pending}&amount=5");
        Assert.Equal(HttpStatusCode.BadGateway, partial.StatusCode);
        Assert.Contains("partial refund requested for a pending transaction", partial.Text());

        var whole = Hosts.Get(Hosts.Payment + $"refund?transaction={pending}&amount=20");
        Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
        Assert.Equal("voided", Details(pending).transactionStatus);

        var settled = Hosts.PayThroughPage(Hosts.Payment, 30m);
        Hosts.Settle();
        var refund = Hosts.Get(Hosts.Payment + $"refund?transaction={settled}&amount=12&currency=USD");
        Assert.Equal(HttpStatusCode.OK, refund.StatusCode);
        // The answer opens with the new refund's id, and the sandbox records the settled charge as
        // that refund's refTransId.
        var refundId = Regex.Match(refund.Text(), @"^TransactionID=(\d+) Amount=12 Currency=USD").Groups[1].Value;
        Assert.Equal(settled, Details(refundId).refTransId);

        Assert.Equal(HttpStatusCode.BadGateway, Hosts.Get(Hosts.Payment + "refund?amount=12").StatusCode);
    }

    [Fact]
    public void NotificationsReachOnTransaction()
    {
        // A card starting with 5 is reported as MasterCard, and its last four digits give
        // XXXX0015.
        var transId = Hosts.PayThroughPage(Hosts.Payment, 40m, cardNumber: "5424000000000015");
        var invoice = Details(transId).order.invoiceNumber;

        Hosts.Notify(Hosts.Payment + "callback", $$$"""{"eventType":"net.authorize.payment.authcapture.created","payload":{"id":"{{{transId}}}","invoiceNumber":"{{{invoice}}}","authAmount":40}}""");
        var captured = Hosts.Log.WaitFor($"transaction ID={invoice} TransactionID={transId} ");
        Assert.NotNull(captured);
        Assert.Contains("State=Captured", captured);
        Assert.Contains("CreditCardDetails { CardNumberLastDigits = XXXX0015, CardHolder = , CardCompany = MasterCard, CardExpiry = XXXX }", captured);

        Hosts.Settle();
        var refundId = Regex.Match(Hosts.Get(Hosts.Payment + $"refund?transaction={transId}&amount=15").Text(), @"TransactionID=(\d+)").Groups[1].Value;
        // The payload names only the refund's id, yet the expected line carries the original
        // charge's invoice and id with Amount=15.
        Hosts.Notify(Hosts.Payment + "callback", $$$"""{"eventType":"net.authorize.payment.refund.created","payload":{"id":"{{{refundId}}}","authAmount":15}}""");
        var refunded = Hosts.Log.WaitFor($"transaction ID={invoice} TransactionID={transId} ", "Amount=15");
        Assert.NotNull(refunded);
    }

    [Fact]
    public void ApiCredentialsAreWrittenAsTemplateFirstAndReadAfter()
    {
        // The credentials file sits in etc beside the assembly's folder. It is deleted first so
        // that the first load must create it, and deleted again in finally so that later runs
        // start without it.
        var file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PaymentGateway).Assembly.Location)!, "..", "etc", "AuthorizeDotNet.credentials"));
        if (File.Exists(file)) File.Delete(file);
        try
        {
            // With no file present, the load writes a template with the <apilogin> placeholder and
            // throws rather than returning credentials.
            Assert.Throws<Exception>(() => Payment.AuthorizeDotNet.APICredentials.LoadOrCreateFromEtc());
            Assert.Contains("\"ApiLogin\":\"<apilogin>\"", File.ReadAllText(file));

            File.WriteAllText(file, """{"ApiLogin":"merchant","ApiKey":"secret","Sandbox":true}""");
            var credentials = Payment.AuthorizeDotNet.APICredentials.LoadOrCreateFromEtc();
            Assert.Equal(("merchant", "secret", true), (credentials.ApiLogin, credentials.ApiKey, credentials.Sandbox));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
