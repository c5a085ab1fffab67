/*
 * Holds Authorize.Net credentials and mode flags, turns them into the SDK's authentication object
 * and environment, and keeps one shared instance loaded on first use.
 */
using AuthorizeNet.Api.Contracts.V1;

namespace GarreMex.Payment.AuthorizeDotNet;


public class Config
{
	public string ApiLogin = "<ApiLogin>";
	public string ApiKey = "<ApiKey>";
	public string SignatureKey = "<SignatureKey>";
	public bool Sandbox;
	public bool Active;

	
	
	public override string ToString() => $"{ApiLogin} {(Sandbox ? "sandbox" : "production")}";
	
	/// <summary>
	/// ApiKey is sent as the transaction key.
	/// </summary>
	public merchantAuthenticationType GetMerchantAuthentication() => new()
	{
		name = ApiLogin,
		Item = ApiKey,
		ItemElementName = ItemChoiceType.transactionKey
	};

	/// <summary>
	/// Derived from Sandbox, so it is left out of JSON.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore()]
	public AuthorizeNet.Environment Environment => Sandbox ? AuthorizeNet.Environment.SANDBOX : AuthorizeNet.Environment.PRODUCTION;

	private static Config? _Default;
	internal static Config? Default {
		// Loads only on the first read; setting null forces a reload on the next read.
		get => _Default ??= ACL.Sys.EtcHandler<Config>.LoadOrCreate("PAYMENT_AUTHORIZE_DOT_NET_CONFIG", ACL.ConfigLib.Tools.GetFullEtcPath("AuthorizeDotNet"));
		set => _Default = value;
	}
}
