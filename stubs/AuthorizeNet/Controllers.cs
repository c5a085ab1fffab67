// Stand-in for the SDK's controllers: each POSTs its request as JSON to the environment's API
// address and reads the answer into its response class.
using System.Text;
using AuthorizeNet.Api.Contracts.V1;
using AuthorizeNet.Api.Controllers.Bases;
using Newtonsoft.Json;

namespace AuthorizeNet.Api.Controllers.Bases
{
    public abstract class ApiOperationBase<TQ, TS> where TQ : ANetApiRequest where TS : ANetApiResponse
    {
        private static readonly HttpClient Client = new();
        private static readonly JsonSerializerSettings Settings = new() { NullValueHandling = NullValueHandling.Ignore };

        private readonly TQ _request;
        private TS _response;
        private ANetApiResponse _errorResponse;

        protected ApiOperationBase(TQ request) => _request = request;

        /// <summary>
        /// Sends <c>{"&lt;request class name&gt;": request}</c>; when the call fails, GetApiResponse
        /// is null and GetErrorResponse holds the failure as message E00001.
        /// </summary>
        public void Execute(Environment environment)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new Dictionary<string, TQ> { [typeof(TQ).Name] = _request }, Settings);
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                using var answer = Client.PostAsync(environment.BaseUrl + "/xml/v1/request.api", content).GetAwaiter().GetResult();
                answer.EnsureSuccessStatusCode();
                _response = JsonConvert.DeserializeObject<TS>(answer.Content.ReadAsStringAsync().GetAwaiter().GetResult())
                    ?? throw new InvalidDataException("empty answer");
                _errorResponse = null;
            }
            catch (Exception ex)
            {
                _response = null;
                _errorResponse = new ANetApiResponse
                {
                    messages = new messagesType
                    {
                        resultCode = messageTypeEnum.Error,
                        message = [new messagesTypeMessage { code = "E00001", text = ex.Message }]
                    }
                };
            }
        }

        /// <summary>
        /// The answer as it came, also when its resultCode is Error; null when the call failed.
        /// </summary>
        public TS GetApiResponse() => _response;

        public ANetApiResponse GetErrorResponse() => _errorResponse;
    }
}

namespace AuthorizeNet.Api.Controllers
{
    public class getMerchantDetailsController(getMerchantDetailsRequest request)
        : ApiOperationBase<getMerchantDetailsRequest, getMerchantDetailsResponse>(request);

    public class getHostedPaymentPageController(getHostedPaymentPageRequest request)
        : ApiOperationBase<getHostedPaymentPageRequest, getHostedPaymentPageResponse>(request);

    public class getTransactionDetailsController(getTransactionDetailsRequest request)
        : ApiOperationBase<getTransactionDetailsRequest, getTransactionDetailsResponse>(request);

    public class createTransactionController(createTransactionRequest request)
        : ApiOperationBase<createTransactionRequest, createTransactionResponse>(request);
}
