using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Starts the programs as their Main starts them, each on a free loopback port, and keeps every
/// line they log.
/// </summary>
static class Hosts
{
    // Not constants, so that a test reading them starts the sandbox first.
    public static readonly string Login = "login", Key = "key";
    public const string SignatureKey = "signature";

    public static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false });
    public static readonly LogLines Log = new();

    static Hosts()
    {
        Trace.Listeners.Add(Log);
        var sandbox = Start(Assembly.Load("AuthorizeNetSandbox"), $"ApiLogin={Login}", $"ApiKey={Key}");
        Environment.SetEnvironmentVariable("AUTHORIZENET_SANDBOX_URL", sandbox.TrimEnd('/'));
    }

    /// <summary>
    /// The sandbox's daily batch: pending captures settle.
    /// </summary>
    public static void Settle() => Http.PostAsync(SandboxUrl + "/settle", new StringContent("")).Result.EnsureSuccessStatusCode();

    public static string SandboxUrl => Environment.GetEnvironmentVariable("AUTHORIZENET_SANDBOX_URL")!;

    static readonly Lazy<string> garreMex = new(() => Start(typeof(GarreMex.Payment.AuthorizeDotNet.Gateway).Assembly,
        $"ApiLogin={Login}", $"ApiKey={Key}", $"SignatureKey={SignatureKey}", "Sandbox"));

    /// <summary>
    /// The GarreMex program's address.
    /// </summary>
    public static string GarreMex => garreMex.Value;

    static readonly Lazy<string> payment = new(() => Start(typeof(Payment.AuthorizeDotNet.Gateway).Assembly,
        $"ApiLogin={Login}", $"ApiKey={Key}", $"SignatureKey={SignatureKey}", "Sandbox"));

    /// <summary>
    /// The Payment program's address.
    /// </summary>
    public static string Payment => payment.Value;

    /// <summary>
    /// Starts a payment of amount on the host at listen and pays it on the sandbox's page with a
    /// card; answers the transaction's id.
    /// </summary>
    public static string PayThroughPage(string listen, decimal amount, string cardNumber = "4111111111111111")
    {
        var forward = Get(listen + FormattableString.Invariant($"pay?amount={amount}&invoice=INV-{amount}&street=Calle%201&zip=06000")).Headers.Location!;
        return PayOnSandboxPage(WebUtility.UrlDecode(forward.Query.Split("token=")[1]), cardNumber);
    }

    /// <summary>
    /// Enters a card on the sandbox's payment page for token; answers the receipt's transaction id.
    /// </summary>
    public static string PayOnSandboxPage(string token, string cardNumber = "4111111111111111")
    {
        var card = new Dictionary<string, string> { ["token"] = token, ["cardNumber"] = cardNumber, ["expirationDate"] = "1230" };
        var receipt = Http.PostAsync(SandboxUrl + "/payment/payment", new FormUrlEncodedContent(card)).Result.Text();
        return System.Text.RegularExpressions.Regex.Match(receipt, "id=\"transId\">(\\d+)<").Groups[1].Value;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Runs the program's Main with args and listen= on a thread of its own, and waits until it
    /// logs that it listens: a connection made while HttpListener.Start runs can crash it.
    /// </summary>
    static string Start(Assembly program, params string[] args)
    {
        var listen = $"http://127.0.0.1:{FreePort()}/";
        new Thread(() => program.EntryPoint!.Invoke(null, [args.Append("listen=" + listen).ToArray()])) { IsBackground = true }.Start();
        Log.WaitFor("listening on " + listen);
        return listen;
    }

    public static HttpResponseMessage Get(string url) => Http.GetAsync(url).Result;

    public static string Text(this HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Posts a notification signed as the processor signs it: sha512= and the upper-case hex of
    /// HMAC-SHA512 over the body, keyed with the signature key.
    /// </summary>
    public static HttpResponseMessage Notify(string url, string body, string key = SignatureKey)
    {
        var message = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        var hash = HMACSHA512.HashData(Encoding.ASCII.GetBytes(key), Encoding.UTF8.GetBytes(body));
        message.Headers.Add("X-ANET-Signature", "sha512=" + Convert.ToHexString(hash));
        return Http.Send(message);
    }
}

/// <summary>
/// Keeps each line written through Trace, so a test can wait for one.
/// </summary>
class LogLines : TraceListener
{
    readonly List<string> lines = [];

    public override void Write(string? message) => WriteLine(message);

    public override void WriteLine(string? message)
    {
        lock (lines)
        {
            lines.Add(message ?? "");
            Monitor.PulseAll(lines);
        }
    }

    /// <summary>
    /// The first line holding every part, waiting for it up to ten seconds; null when none comes.
    /// </summary>
    public string? WaitFor(params string[] parts)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        lock (lines)
        {
            while (true)
            {
                var line = lines.FirstOrDefault(l => parts.All(l.Contains));
                var left = until - DateTime.UtcNow;
                if (line != null || left <= TimeSpan.Zero) return line;
                Monitor.Wait(lines, left);
            }
        }
    }

    public bool Any(params string[] parts)
    {
        lock (lines) return lines.Any(l => parts.All(l.Contains));
    }
}
