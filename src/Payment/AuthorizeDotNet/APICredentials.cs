/*
 * Holds an Authorize.Net login, transaction key and sandbox flag, and turns them into the SDK's
 * merchant authentication object and target environment. Credentials come from a JSON file in an
 * etc directory next to the folder of the executing assembly. The first read of Default loads that
 * file and caches the result. If the file is absent, it is written from the given or built-in
 * values and an exception is thrown, so the caller must edit the file and try again.
 */
using AuthorizeNet.Api.Contracts.V1;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Payment.AuthorizeDotNet
{ 
    public class APICredentials
    {
        public string ApiLogin;
        public string ApiKey;
        public bool Sandbox;

        /// <summary>
        /// Cache behind Default; stays null until the first get or an explicit set.
        /// </summary>
        static APICredentials _Default = null;
        public override string ToString() => ApiLogin + " " + (Sandbox ? "sandbox" : "production");

        /// <summary>
        /// ApiKey is sent as the transaction key variant of the authentication choice.
        /// </summary>
        public merchantAuthenticationType GetMerchantAuthentication() => 
            new merchantAuthenticationType() { name = ApiLogin, Item = ApiKey,
                ItemElementName = ItemChoiceType.transactionKey };

        public AuthorizeNet.Environment Environment => 
            Sandbox ? AuthorizeNet.Environment.SANDBOX : AuthorizeNet.Environment.PRODUCTION;

        internal static APICredentials Default
        {
            // Setting null makes the next get reload from disk.
            get => _Default ?? (_Default = LoadOrCreateFromEtc());
            set => _Default = value;
        }

        public static APICredentials LoadOrCreateFromEtc(APICredentials credentials = null)
        {
            var srcPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // For example, an assembly in /app/bin resolves to /app/etc.
            var etcDir = Path.GetFullPath( Path.Combine(srcPath, "..", "etc"));

            if (!Directory.Exists(etcDir))
            {
                Trace.WriteLine("create etc dir " + etcDir);
                Directory.CreateDirectory(etcDir);
            }

            var fpath = Path.Combine(etcDir, "AuthorizeDotNet.credentials");

            if (!File.Exists(fpath))
            {
                if (credentials == null) credentials = new APICredentials
                {
                    ApiKey = "<apikey>",
                    ApiLogin = "<apilogin>",
                    Sandbox = true // caution: before switching to false, check that everything works in sandbox mode
                };

                var credentialsString = Newtonsoft.Json.JsonConvert.SerializeObject(credentials);
                File.WriteAllText(fpath, credentialsString);
                Trace.WriteLine("created credential file " + fpath);

                // Throws even after writing the file, so nothing is cached and the next Default
                // read tries the file again.
                throw new Exception("credential file " + fpath + " needs to be setup");
            }

            Trace.WriteLine("load credential file " + fpath);

            var s = File.ReadAllText(fpath);
            // When the file exists, the credentials argument is ignored and the file's contents
            // are returned.
            credentials = Newtonsoft.Json.JsonConvert.DeserializeObject<APICredentials>(s);

            return credentials;
        }

    }
}
