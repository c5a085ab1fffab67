// Stand-in for ACL.Logging: one line a call through System.Diagnostics.Trace, led by its level.
using System.Diagnostics;

namespace ACL.Logging;

public static class Log
{
    public static void Info(string text) => Trace.WriteLine("INFO " + text);

    /// <summary>
    /// Logs text and hands value back, so a log line can stand where a value is expected.
    /// </summary>
    public static T Info<T>(string text, T value)
    {
        Info(text);
        return value;
    }

    public static void Warning(string text) => Trace.WriteLine("WARNING " + text);

    public static void Error(string text) => Trace.WriteLine("ERROR " + text);

    public static void Error(Exception exception, string text) => Error(text + " " + exception);
}
