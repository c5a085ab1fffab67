/*
 * Holds Authorize.Net credentials and mode flags and turns them into the SDK's merchant
 * authentication object and target environment. It also keeps one process-wide default instance
 * that is loaded on first read unless something has assigned it earlier.
 */
using System;

using ACL.Sys;

using Newtonsoft.Json;

namespace Payment.AuthorizeDotNet
{
    using AuthorizeNet;
    using AuthorizeDotNet = AuthorizeNet.Api.Contracts.V1;

    public class Config
    {
        public string ApiLogin = "<ApiLogin>";
        public string ApiKey = "<ApiKey>";
        public string SignatureKey = "<SignatureKey>";
        public bool Sandbox = false;
        public bool Active = false;

        static Config _Default;

        public override string ToString()
            => $"{this.ApiLogin} {(this.Sandbox ? "sandbox" : "production")}";

        [JsonIgnore]
        public Environment Environment => this.Sandbox ? Environment.SANDBOX : Environment.PRODUCTION;

        public AuthorizeDotNet.merchantAuthenticationType GetMerchantAuthentication()
            => new()
            {
                name = this.ApiLogin,
                Item = this.ApiKey,
                ItemElementName = AuthorizeDotNet.ItemChoiceType.transactionKey,
            };

        internal static Config Default
        {
            get
            {
                // The first read loads or creates the config through EtcHandler under this name
                // and the AuthorizeDotNet etc path, then caches it. Later reads return the cached
                // instance.
                return _Default ?? (_Default = EtcHandler<Config>.LoadOrCreate("PAYMENT_AUTHORIZE_DOT_NET_CONFIG", ACL.ConfigLib.Tools.GetFullEtcPath("AuthorizeDotNet"), null));
            }
            set
            {
                // Assigning replaces the cached instance, so a later get skips loading; Program
                // does this with command-line values.
                _Default = value;
            }
        }
    }
}
