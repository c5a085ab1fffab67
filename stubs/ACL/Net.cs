// Stand-in for ACL.Net: the request and response that a gateway's callback sees, and HTML helpers.
using System.Net;
using System.Text;

namespace ACL.Net;

/// <summary>
/// An incoming request whose body is read once, so it outlives the listener's request.
/// </summary>
public class HttpRequest
{
    private readonly HttpListenerRequest _request;
    private readonly Dictionary<string, string?> _headers = [];

    public HttpRequest(HttpListenerRequest request)
    {
        _request = request;
        using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
        ContentText = reader.ReadToEnd();
        foreach (var name in request.Headers.AllKeys)
            if (name != null) _headers[HttpHeaderFields.PrepareKeyForHeader(name)] = request.Headers[name];
    }

    public string ContentText { get; }

    /// <summary>
    /// The decoded query-string value of name, or null.
    /// </summary>
    public string? this[string name] => _request.QueryString[name];

    /// <summary>
    /// The header kept under key, which comes from HttpHeaderFields.PrepareKeyForHeader; null when absent.
    /// </summary>
    public string? GetHeaderVal(string key) => _headers.GetValueOrDefault(key);
}

/// <summary>
/// The page a callback answers: text/html in UTF-8.
/// </summary>
public class HttpResponse(string content)
{
    public string Content { get; } = content;

    public string ContentType => "text/html; charset=utf-8";
}

public static class HttpHeaderFields
{
    /// <summary>
    /// The key a header is kept under: its name, trimmed and in lower case.
    /// </summary>
    public static string PrepareKeyForHeader(string name) => name.Trim().ToLowerInvariant();
}

public static class Tools
{
    /// <summary>
    /// A POST form to action with one hidden input a field, HTML-encoded.
    /// </summary>
    public static string GetPostFormHtml(string action, params (string name, string value)[] fields)
    {
        var html = new StringBuilder($"<form method=\"post\" action=\"{WebUtility.HtmlEncode(action)}\">\n");
        foreach (var (name, value) in fields)
            html.Append($"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(name)}\" value=\"{WebUtility.HtmlEncode(value)}\" />\n");
        return html.Append("<noscript><input type=\"submit\" value=\"Continue\" /></noscript>\n</form>").ToString();
    }

    /// <summary>
    /// A whole page that submits form as soon as it is loaded.
    /// </summary>
    public static string GetFormSubmitPage(string form)
        => $"<!DOCTYPE html>\n<html><body onload=\"document.forms[0].submit()\">\n{form}\n</body></html>";

    public static bool BytesAreEqual(byte[] a, byte[] b) => a.AsSpan().SequenceEqual(b);
}
