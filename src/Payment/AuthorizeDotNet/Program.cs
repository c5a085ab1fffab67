/*
 * Console entry point: it traces to the console and, when ApiLogin is given, replaces
 * Config.Default with command-line credentials. It then starts a test listener with a new Gateway.
 */
using ACL;
using ACL.Sys;

using System.Diagnostics;


namespace Payment.AuthorizeDotNet
{
    class Program
    {
        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            var argm = new AppArguments(args);

            var login = argm["ApiLogin"];

            if (login != null)
            {
                // The config is marked active, and Sandbox is set by the mere presence of that
                // argument.
                Config.Default = new Config
                {
                    ApiLogin = login,
                    ApiKey = argm["ApiKey"],
                    SignatureKey = argm["SignatureKey"],
                    Sandbox = argm.Exists("Sandbox"),
                    Active = true
                };
            }

            Engine.TestListen(argm["listen"], new Gateway());
        }
    }
}
