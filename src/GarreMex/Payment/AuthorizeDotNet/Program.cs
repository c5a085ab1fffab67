/*
 * Console host that builds a Gateway, optionally replacing the default config with credentials
 * from the command line, and passes it to PaymentEngine.TestListen together with the listen
 * argument.
 */
using System.Diagnostics;
using ACL.Logging;
using ACL.Sys;
using GarreMex.Payment;

namespace GarreMex.Payment.AuthorizeDotNet;

class Program
{
    static void Main(string[] args)
    {
        Trace.Listeners.Add(new ConsoleTraceListener());

        var pargs = new AppArguments(args);

        string? login;

        // Only when ApiLogin is given is Config.Default replaced; Sandbox is true when the
        // argument merely exists, and Active is forced on.
        if ((login = pargs["ApiLogin"]) != null)
            Config.Default = new()
            {
                ApiLogin = login,
                ApiKey = pargs["ApiKey"],
                SignatureKey = pargs["SignatureKey"],
                Sandbox = pargs.Exists("Sandbox"),
                Active = true
            };

        var gateway = new Gateway();

        var _ = PaymentEngine.TestListen(pargs["listen"], gateway);
    } //Main
} //program
