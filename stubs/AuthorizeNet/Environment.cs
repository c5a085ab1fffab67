// Stand-in for the SDK's AuthorizeNet.Environment: where the API and the hosted payment page are.
namespace AuthorizeNet;

public class Environment
{
    /// <summary>
    /// Points at the variable AUTHORIZENET_SANDBOX_URL when it is set, so that a local sandbox
    /// stand-in can take the public sandbox's place.
    /// </summary>
    public static readonly Environment SANDBOX = new("https://test.authorize.net", "AUTHORIZENET_SANDBOX_URL");
    public static readonly Environment PRODUCTION = new("https://accept.authorize.net", null);

    private readonly string _baseUrl;
    private readonly string _variable;

    private Environment(string baseUrl, string variable)
    {
        _baseUrl = baseUrl;
        _variable = variable;
    }

    /// <summary>
    /// Read at each use, without a trailing '/'.
    /// </summary>
    public string BaseUrl => (_variable == null ? null : System.Environment.GetEnvironmentVariable(_variable))?.TrimEnd('/') ?? _baseUrl;
}
