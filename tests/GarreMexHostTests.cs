/*
 * Runs the GarreMex host on its edge cases: a callback carrying a token serves a form that submits
 * itself to the sandbox's payment page, and a notification signed with the wrong key is still
 * answered "ok" but is only logged as a mismatch. The last test starts a separate process with no
 * ApiLogin, which writes an inactive config template and refuses pay with 503.
 */
using System.Diagnostics;
using System.Net;
using Xunit;

namespace Tests;

public class GarreMexHostTests
{
    [Fact]
    public void CallbackWithTokenServesFormPostingTokenToSandboxPage()
    {
        var page = Hosts.Get(Hosts.GarreMex + "callback?tpl=3&token=abc").Text();

        Assert.Contains($"action=\"{Hosts.SandboxUrl}/payment/payment\"", page);
        Assert.Contains("name=\"token\" value=\"abc\"", page);
        Assert.Contains("document.forms[0].submit()", page);
    }

    [Fact]
    public void NotificationWithWrongSignatureNeverReachesOnTransaction()
    {
        var body = """{"eventType":"net.authorize.payment.authcapture.created","payload":{"id":"1","merchantReferenceId":"unsigned-payment"}}""";

        // Notify signs with "not the key", so the HMAC in the header cannot match the one the host
        // computes with its own signature key.
        var answer = Hosts.Notify(Hosts.GarreMex + "callback", body, key: "not the key");

        Assert.Equal("ok", answer.Text());
        Assert.NotNull(Hosts.Log.WaitFor("signature mismatch", "unsigned-payment"));
        Assert.False(Hosts.Log.Any("transaction ID=unsigned-payment"));
    }

    [Fact]
    public void WithoutApiLoginTheConfigFileIsWrittenInactiveAndPayIsRefused()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "AuthorizeDotNet.json");
        var listen = $"http://127.0.0.1:{Hosts.FreePort()}/";
        // A separate process, so the config path variable reaches only this program and no
        // ApiLogin argument is passed to it.
        var start = new ProcessStartInfo("dotnet", ["exec", typeof(GarreMex.Payment.AuthorizeDotNet.Gateway).Assembly.Location, "listen=" + listen])
        {
            RedirectStandardOutput = true,
            Environment = { ["PAYMENT_AUTHORIZE_DOT_NET_CONFIG"] = file }
        };
        using var program = Process.Start(start)!;
        try
        {
            // Waits for the listening line before sending pay; if the process exits first,
            // ReadLine returns null and the loop ends.
            while (program.StandardOutput.ReadLine() is { } line && !line.Contains("listening on")) { }
            var pay = Hosts.Get(listen + "pay?amount=5");

            Assert.Equal(HttpStatusCode.ServiceUnavailable, pay.StatusCode);
            var template = File.ReadAllText(file);
            Assert.Contains("\"Active\": false", template);
            Assert.Contains("\"ApiLogin\": \"<ApiLogin>\"", template);
        }
        finally
        {
            program.Kill();
        }
    }
}
