/*
 * Connects the payment host to the Authorize.Net hosted payment page, webhooks and refunds, always
 * reading credentials from Config.Default. StartPayment gets a hosted-page token and forwards the
 * buyer to the host's callback URL, which carries the token and its length. When the buyer hits
 * that URL, HandleCallback returns a page posting the token to the hosted page. Any other callback
 * is treated as a webhook: a thread-pool worker verifies its HMAC-SHA512 signature, parses it,
 * adds card details and reports through OnTransaction. StartRefund looks up the original
 * transaction and sends either a void or a refund.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;

using Newtonsoft.Json;

using ACL.Net;
using Payment;


namespace Payment.AuthorizeDotNet
{
    using AuthorizeDotNet = AuthorizeNet.Api.Contracts.V1;
    using AuthorizeDotNetCntr = AuthorizeNet.Api.Controllers;

    public class Gateway : IGateway, IRefundGateway
    {
        /// <summary>
        /// Query parameter names shared by GetPaymentFormUrl, which writes them, and
        /// HandleCallback/GetPaymentForm, which read them back. "tpl" carries the unencoded token
        /// length so the received token can be checked against it.
        /// </summary>
        const string TokenParam = "token";
        const string TokenParamLen = "tpl";

        /// <summary>
        /// A webhook with this eventType goes to HandleRefundNotification instead of being reported
        /// as a payment.
        /// </summary>
        const string RefundEventType = "net.authorize.payment.refund.created";

        public override string ToString() => this.Name;

        public bool Active => Config.Default.Active;
        public PaymentMethod[] PaymentMethods => new[] { PaymentMethod.CreditCard };
        public string Name => "Authorize.Net";
        public string ProviderCode => "authorizenet";

        /// <summary>
        /// Set by the host and invoked from a thread-pool worker. GetPaymentResult calls it without
        /// a null check, so it must be assigned before notifications arrive; otherwise the
        /// resulting exception is only traced.
        /// </summary>
        public System.Action<TransactionInfo> OnTransaction
        {
            private get;
            set;
        }
        
        /// <summary>
        /// Diagnostic call that traces merchant name, gateway id and processor names on success. It
        /// returns the raw response, which may be null.
        /// </summary>
        public static AuthorizeDotNet.getMerchantDetailsResponse GetMerchantDetails(Config config)
        {
            AuthorizeDotNet.getMerchantDetailsRequest merchantDetailsRequest = new()
            {
                merchantAuthentication = config.GetMerchantAuthentication()
            };

            AuthorizeDotNetCntr.getMerchantDetailsController ctrl = new(merchantDetailsRequest);
            ctrl.Execute(config.Environment);

            AuthorizeDotNet.getMerchantDetailsResponse response = ctrl.GetApiResponse();

            if(response != null)
            {
                if(response.messages.resultCode == AuthorizeDotNet.messageTypeEnum.Ok)
                {
                    Trace.WriteLine($"BaseURL: {config.Environment.BaseUrl}\n" 
                        + $"Merchant Name: {response.merchantName}\n"
                        + $"Gateway ID: {response.gatewayId}\n"
                        + $"Processors: {String.Join("; ", response.processors.Select(p => p.name))}");
                    
                }
                else
                {
                    Trace.WriteLine("Failed to get merchant details.");
                }
            }
            else
            {
                Trace.WriteLine("Null Response.");
            }

            return response;
        }

        /// <summary>
        /// Requests a hosted-page token for an authCapture of info.Amount, with idPayment as the
        /// invoice number so later webhooks can be mapped back to the payment. It throws on a null
        /// or non-Ok response and returns the token otherwise.
        /// </summary>
        static string GetAcceptPaymentPageToken(string idPayment, PaymentInfo info,
            string returnUrl, string cancelUrl,
            string merchantName = null, Config config = null)
        {
            if (config == null)
            {
                config = Config.Default;
            }

            // Each setting value is the JSON of an anonymous object, for example
            // {"showBankAccount":false}.
            AuthorizeDotNet.settingType GetSetting(AuthorizeDotNet.settingNameEnum key, object value)
            {
                return new()
                {
                    settingName = key.ToString(),
                    settingValue = JsonConvert.SerializeObject(value)
                };
            }

            // Hides the bank account option and enables the receipt page, with buttons leading to
            // returnUrl and cancelUrl.
            var settings = new[]
            {
                GetSetting(AuthorizeDotNet.settingNameEnum.hostedPaymentPaymentOptions, new
                {
                    showBankAccount = false
                }),
                GetSetting(AuthorizeDotNet.settingNameEnum.hostedPaymentReturnOptions, new
                {
                    showReceipt = true,
                    url = returnUrl,
                    urlText = "Continue",
                    cancelUrl = cancelUrl,
                    cancelUrlText = "Cancel"
                })
            };

            var transaction = new AuthorizeDotNet.transactionRequestType
            {
                transactionType = AuthorizeDotNet.transactionTypeEnum.authCaptureTransaction.ToString(),
                amount = info.Amount,
                order = new AuthorizeDotNet.orderType
                {
                    invoiceNumber = idPayment,
                    description = info.Description
                },
                billTo = new AuthorizeDotNet.customerAddressType
                {
                    firstName = info.FirstName,
                    lastName = info.LastName,
                    address = info.Street,
                    zip = info.ZipCode,
                    city = info.City,
                    country = info.Country,
                    state = info.State
                }
            };

            AuthorizeDotNet.getHostedPaymentPageRequest apireq = new()
            {
                transactionRequest = transaction,
                hostedPaymentSettings = settings,
                merchantAuthentication = config.GetMerchantAuthentication()
            };

            AuthorizeDotNetCntr.getHostedPaymentPageController ctrl = new(apireq);
            ctrl.Execute(config.Environment);

            var response = ctrl.GetApiResponse();

            // A null response means the SDK produced no success response; the first message of the
            // error response, if any, becomes the exception text.
            if (response == null)
            {
                var error = ctrl.GetErrorResponse()?.messages?.message[0];
                throw new Exception(error != null ? "code:" + error.code + " text:" + error.text : "unknown error");
            }

            var messages = response?.messages; 
            var message = messages?.message[0];

            if (messages?.resultCode == AuthorizeDotNet.messageTypeEnum.Ok)
            {
                Trace.WriteLine($"code:{message.code} text:{message.text} token:{response.token}");
            }
            else if (response != null)
            {
                Trace.WriteLine("error:" + message.code + " " + message.text);
                throw new Exception("code:" + message.code + " text:" + message.text);
            }

            // Reaching this line means resultCode was Ok, because every other case has already
            // thrown.
            return response.token;
        }

        /// <summary>
        /// Example: a token "ab+cd" gives CallbackUrl?tpl=5&amp;token=ab%2Bcd. The length is taken
        /// before URL encoding.
        /// </summary>
        public static string GetPaymentFormUrl(StartPaymentRequest request)
        {
            var info = request.Info;
            var returnUrl = request.ReturnUrl;

            // Only '&' is escaped here; all other characters in the return URL pass through
            // unchanged.
            if (returnUrl.Contains('&'))
            {
                returnUrl = returnUrl.Replace("&", "%26");
            }

            // Return and cancel both lead back to the same URL.
            var cancelUrl = returnUrl;
            var redirUrl = returnUrl;

            Trace.WriteLine($"getpaymentform id:{request.IdPayment} return:{redirUrl} cancel:{cancelUrl}");
            var config = Config.Default;

            var token = GetAcceptPaymentPageToken(request.IdPayment, info, redirUrl, cancelUrl,  null, config);
            var encToken = WebUtility.UrlEncode(token);

            var url = $"{request.CallbackUrl}" + "?" +
                $"{TokenParamLen}={token.Length}" + "&" +
                $"{TokenParam}={encToken}";

            return url;
        }

        /// <summary>
        /// A length mismatch is only traced; the form is built either way. A non-numeric tpl skips
        /// the check.
        /// </summary>
        public static string GetPaymentForm(string token, string tpl)
        {
            if(int.TryParse(tpl, out int tplen) && token.Length != tplen)
            {
                Trace.WriteLine($"authorize get payment form error checking tpl:{tpl} <> len:{tplen} for token:{token}");
            }
            else
            {
                Trace.WriteLine("authorize get payment form tpl:" + tpl + " token:" + token);
            }

            var conf = Config.Default;
            // Posts the token to "/payment/payment" under the configured environment's base URL,
            // then wraps the form in the page returned to the browser.
            string form = Tools.GetPostFormHtml(conf.Environment.BaseUrl + "/payment/payment", (TokenParam, token));
            var html = Tools.GetFormSubmitPage(form);
            return html;
        }

        /// <summary>
        /// Only forwards the buyer. The payment outcome arrives later as a webhook.
        /// </summary>
        public void StartPayment(StartPaymentRequest request)
            => request.Forward(GetPaymentFormUrl(request));

        /// <summary>
        /// Traces the outcome and returns the response as is, possibly null or non-Ok, without
        /// throwing on an error result. Callers read .transaction through null propagation.
        /// </summary>
        public static AuthorizeDotNet.getTransactionDetailsResponse GetTransactionDetails(Config config, string transactionId)
        {
            AuthorizeDotNet.getTransactionDetailsRequest req = new()
            {
                transId = transactionId,
                merchantAuthentication = config.GetMerchantAuthentication()
            };

            AuthorizeDotNetCntr.getTransactionDetailsController ctrl = new(req);
            ctrl.Execute(config.Environment);

            var response = ctrl.GetApiResponse();

            AuthorizeDotNet.messagesType responseMessages = response?.messages;

            if (responseMessages != null && responseMessages.resultCode == AuthorizeDotNet.messageTypeEnum.Ok)
            {
                var transaction = response.transaction;

                if (transaction != null)
                {
                    Trace.WriteLine($"transaction id:{transaction.transId} type:{transaction.transactionType} status:{transaction.transactionStatus} amount:{transaction.authAmount} settled:{transaction.settleAmount}");
                }
                else
                {
                    Trace.WriteLine("no transaction details for otherwise ok id " + transactionId);
                }
            }
            else if (response != null)
            {
                AuthorizeDotNet.messagesTypeMessage message = responseMessages?.message[0];
                Trace.WriteLine($"error:{message.code} {message.text} for transaction id {transactionId}");
            }

            return response;
        }

        /// <summary>
        /// Test helper that charges a fixed card for the given amount. capture=false sends authOnly
        /// instead of authCapture, and each outcome is only traced before the response is returned.
        /// </summary>
        public static AuthorizeDotNet.ANetApiResponse AuthorizeAndCaptureTest(Config config, 
            decimal amount, bool capture = true)
        {
            AuthorizeDotNet.creditCardType creditCard = new()
            {
                cardNumber = "4111111111111111",
                expirationDate = "1028"
            };

            var tranType = capture ? AuthorizeDotNet.transactionTypeEnum.authCaptureTransaction : AuthorizeDotNet.transactionTypeEnum.authOnlyTransaction;

            AuthorizeDotNet.transactionRequestType tranRequest = new AuthorizeDotNet.transactionRequestType
            {
                transactionType = tranType.ToString(),
                amount = amount,
                payment = new AuthorizeDotNet.paymentType { Item = creditCard }
            };

            AuthorizeDotNet.createTransactionRequest request = new()
            {
                transactionRequest = tranRequest,
                merchantAuthentication = config.GetMerchantAuthentication()
            };
            AuthorizeDotNetCntr.createTransactionController controller =new(request);

            controller.Execute(config.Environment);

            AuthorizeDotNet.createTransactionResponse response = controller.GetApiResponse();

            if (response != null)
            {
                if (response.messages.resultCode == AuthorizeDotNet.messageTypeEnum.Ok)
                {
                    // Message entries on the transaction response mean it went through; without
                    // them the errors list, if present, holds the reason.
                    if (response.transactionResponse.messages != null)
                    {
                        Trace.WriteLine("Successfully created transaction with Transaction ID: " + response.transactionResponse.transId);
                        Trace.WriteLine("Response Code: " + response.transactionResponse.responseCode);
                        Trace.WriteLine("Message Code: " + response.transactionResponse.messages[0].code);
                        Trace.WriteLine("Description: " + response.transactionResponse.messages[0].description);
                        Trace.WriteLine("Success, Auth Code : " + response.transactionResponse.authCode);
                    }
                    else
                    {
                        Trace.WriteLine("Failed Transaction.");
                        if (response.transactionResponse.errors != null)
                        {
                            Trace.WriteLine("Error Code: " + response.transactionResponse.errors[0].errorCode);
                            Trace.WriteLine("Error message: " + response.transactionResponse.errors[0].errorText);
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Failed Transaction.");
                    if (response.transactionResponse != null && response.transactionResponse.errors != null)
                    {
                        Trace.WriteLine("Error Code: " + response.transactionResponse.errors[0].errorCode);
                        Trace.WriteLine("Error message: " + response.transactionResponse.errors[0].errorText);
                    }
                    else
                    {
                        Trace.WriteLine("Error Code: " + response.messages.message[0].code);
                        Trace.WriteLine("Error message: " + response.messages.message[0].text);
                    }
                }
            }
            else
            {
                Trace.WriteLine("Null Response.");
            }

            return response;
        }

        /// <summary>
        /// All failures become RefundFailed, except a null request, which throws. The original
        /// transaction must exist and be a credit-card transaction before anything is sent.
        /// </summary>
        public RefundResult StartRefund(StartRefundRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var originalTransId = request.Info.OriginalTransactionID;
            // An empty or null original id fails before any API call.
            if (string.IsNullOrEmpty(originalTransId))
            {
                return new RefundFailed("no transactionid given for refund");
            }

            var config = Config.Default;
            decimal refundAmount = request.Info.Amount;

            try
            {
                var origTransDetails = GetTransactionDetails(config, originalTransId)?.transaction;

                if(origTransDetails == null)
                { 
                    return new RefundFailed($"no transaction details found for {originalTransId} - cannot get original transaction details");
                }

                var creditCard = origTransDetails?.payment?.Item as AuthorizeDotNet.creditCardMaskedType;
                if(creditCard == null)
                {
                    return new RefundFailed($"transaction {originalTransId} was not a credit card transaction - refund not implemented");
                }

                // True while the capture is still pending settlement, which selects a void.
                bool pendingSettlement = false;
                // A pending capture can only be voided in full. Example: captured 25.00 with 10.00
                // requested fails; 25.00 requested becomes a void. A settleAmount of 0 falls back
                // to authAmount.
                if(origTransDetails.transactionStatus == AuthorizeDotNet.transactionStatusEnum.capturedPendingSettlement.ToString())
                {
                    // captured but not yet settled, only a full void is possible
                    decimal captureAmount = origTransDetails.settleAmount != 0 ? origTransDetails.settleAmount : origTransDetails.authAmount;

                    if (captureAmount <= 0)
                    {
                        return new RefundFailed($"transaction {originalTransId} has no amount");
                    }

                    if (captureAmount != refundAmount)
                    {
                        return new RefundFailed($"transaction {originalTransId} could not be refunded - partial refund requested for a pending transaction (retry later after settlement or refund fully)");
                    }

                    pendingSettlement = true;
                }

                AuthorizeDotNet.transactionRequestType transactionRequest;
                // A void references only the original id and carries no amount. Any other status
                // sends refundTransaction with the requested amount.
                if (pendingSettlement)
                {
                    transactionRequest = new AuthorizeDotNet.transactionRequestType
                    {
                        transactionType = AuthorizeDotNet.transactionTypeEnum.voidTransaction.ToString(),
                        refTransId = originalTransId
                    };
                }
                else
                {
                    // A refund sends the masked card number and expiry from the original.
                    transactionRequest = new AuthorizeDotNet.transactionRequestType
                    {
                        transactionType = AuthorizeDotNet.transactionTypeEnum.refundTransaction.ToString(),
                        amount = refundAmount,
                        refTransId = originalTransId,
                        payment = new AuthorizeDotNet.paymentType
                        { 
                            Item = new AuthorizeDotNet.creditCardType
                            { 
                                cardNumber = creditCard.cardNumber,
                                expirationDate = creditCard.expirationDate 
                            } 
                        }
                    };
                }

                AuthorizeDotNet.createTransactionRequest createRequest = new()
                {
                    transactionRequest = transactionRequest,
                    merchantAuthentication = config.GetMerchantAuthentication()
                };

                AuthorizeDotNetCntr.createTransactionController controller = new(createRequest);

                controller.Execute(config.Environment);

                AuthorizeDotNet.createTransactionResponse response = controller.GetApiResponse();

                // Uses the same error-response handling as the token request.
                if (response == null)
                {
                    var error = controller.GetErrorResponse()?.messages?.message[0];
                    return new RefundFailed( error != null ? "code:" + error.code + " text:" + error.text : "unknown error");
                }

                var transResponse = response.transactionResponse;
                var messages = response?.messages; 
                var message = messages?.message[0];

                if (messages?.resultCode == AuthorizeDotNet.messageTypeEnum.Ok)
                {
                    // Success needs both an Ok result and transaction responseCode "1". Everything
                    // else falls through to failure, using the first error text, then the message
                    // text, then "unknown error".
                    if (transResponse?.responseCode == "1")
                    {
                        Trace.WriteLine($"authorize refund ok for transaction {originalTransId} refund:{transResponse.transId} amount {refundAmount} {message?.text}");
                        return new RefundSuccess(transResponse.transId, refundAmount, request.Info.Currency, message?.text);
                    }
                }

                var errorMsg = transResponse?.errors?[0]?.errorText ?? message?.text ?? "unknown error";
                Trace.WriteLine($"authorize refund failed for transaction {originalTransId} code:{transResponse?.responseCode} text:{errorMsg}");
                return new RefundFailed($"code:{transResponse?.responseCode} text:{errorMsg}");
            }
            catch(Exception ex)
            {
                // Any exception, including those from the detail lookup, is turned into a failure
                // result rather than rethrown.
                Trace.WriteLine($"authorize refund error for transaction {originalTransId}: {ex}");
                return new RefundFailed(ex.Message);
            }
        }

        /// <summary>
        /// Serves two roles: the buyer returning from GetPaymentFormUrl's link, and webhook posts
        /// from the gateway.
        /// </summary>
        public HttpResponse HandleCallback(HttpRequest request)
        {
            const string signatureHeader = "X-ANET-Signature";

            // The presence of the token parameter separates the buyer's browser request from a
            // webhook.
            var token = request[TokenParam];
            if (token != null) 
            {
                var tokenlen = request[TokenParamLen];
                var html = GetPaymentForm(token, tokenlen);
                return new HttpResponse(html);
            }

            // The body and signature are copied into locals, so the worker captures only these
            // strings, not the request.
            var notifyPayload = request.ContentText;
            var notifySig = request.GetHeaderVal(HttpHeaderFields.PrepareKeyForHeader(signatureHeader));

            // Verification runs after the reply. The sender always gets "ok", even if the
            // signature later fails.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                this.GetPaymentResult(notifyPayload, notifySig);
            });

            return new HttpResponse("ok");
        }

        /// <summary>
        /// HMAC-SHA512 over the UTF-8 bytes of the raw body, keyed with the signature key.
        /// </summary>
        static byte[] GetMessageHash(string message, byte[] keyBytes)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            using var hmac = new HMACSHA512(keyBytes);
            var messageBytes = encoding.GetBytes(message);

            var hashmessage = hmac.ComputeHash(messageBytes);

            return hashmessage;
        }

        /// <summary>
        /// Checks run in order: a configured key, the "sha512=" prefix (case-insensitive), hex
        /// decoding, then the HMAC compare. The JSON is parsed only after the compare succeeds.
        /// </summary>
        void GetPaymentResult(string text, string signature)
        {
            try
            {
                var signatureKey = Config.Default.SignatureKey;

                if (string.IsNullOrEmpty(signatureKey))
                {
                    throw new Exception("no signature key configured, cannot verify notification " + text);
                }

                var prefix = "sha512=";

                if (signature == null || !signature.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("no prefix " + prefix + " on signature " + signature);
                }

                var sigbytes = GetHexBytes(signature.Substring(prefix.Length));

                var hashBytes = GetMessageHash(text, KeyToBytes(signatureKey));

                // FixedTimeEquals also returns false when lengths differ, for example after a
                // truncated header.
                if (!CryptographicOperations.FixedTimeEquals(sigbytes, hashBytes))
                {
                    throw new Exception("signature mismatch on message " + text + " with signature " + signature);
                }

                Trace.WriteLine(text);
                WebHookNotification notif = JsonConvert.DeserializeObject<WebHookNotification>(text);
                var payload = notif.payload;

                var eventType = notif.eventType;
                var paymentid = payload.invoiceNumber;

                Trace.WriteLine($"webhook notification {eventType} idpayment:{paymentid} transid:{payload.id} amount:{payload.authAmount} result:{payload.responseCode} avs:{payload.avsResponse} code:{payload.authCode}");

                if (eventType == RefundEventType)
                {
                    // refund notification
                    HandleRefundNotification(payload);
                    return;
                }

                // "net.authorize.payment.authcapture.created" maps to Captured; every other
                // non-refund event type maps to Authorized.
                TransactionInfo info = new()
                {
                    ID = paymentid,
                    State = eventType == "net.authorize.payment.authcapture.created" ?
                          TransactionState.Captured : TransactionState.Authorized,
                    Timestamp = DateTimeOffset.UtcNow,
                    TransactionID = payload.id
                };

                // Card details are optional: a failed lookup is traced and the transaction is
                // still reported.
                try
                {
                    var transDetails = GetTransactionDetails(Config.Default, payload.id)?.transaction;

                    if (transDetails?.payment?.Item is AuthorizeDotNet.creditCardMaskedType ccd)
                    {
                        info.Details = new CreditCardDetails(ccd.cardNumber, null, ccd.cardType, ccd.expirationDate);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("cannot get transaction details for transid:" + payload.id + ": " + ex.Message);
                }

                OnTransaction(info);
            }
            catch (Exception ex)
            {
                // Every error, including signature failures, is only traced here, since the HTTP
                // reply was already sent.
                Trace.WriteLine($"error processing {text}: {ex}");
            }
        }

        /// <summary>
        /// Resolves the payment id and original transaction id for a refund webhook, then reports
        /// the refund with State Captured and the payload amount.
        /// </summary>
        void HandleRefundNotification(WebHookNotification.PayLoad p)
        {
            try
            {
                var config = Config.Default;

                // The refund webhook payload contains the refund transaction ID.
                // Fetch its details to get refTransId (the original transaction).
                var refundDetails = GetTransactionDetails(config, p.id)?.transaction;
                var originalTransId = refundDetails?.refTransId;

                // Get invoiceNumber from the original transaction (our external payment ID)
                var invoiceNumber = refundDetails?.order?.invoiceNumber;
                // A second lookup on the original transaction runs only when the refund
                // transaction carries no invoice number.
                if (invoiceNumber == null && originalTransId != null)
                {
                    var origDetails = GetTransactionDetails(config, originalTransId)?.transaction;
                    invoiceNumber = origDetails?.order?.invoiceNumber;
                }

                // When lookups fail, both ids fall back to the refund transaction id from the
                // payload.
                TransactionInfo info = new()
                {
                    ID = invoiceNumber ?? p.id,
                    TransactionID = originalTransId ?? p.id,
                    Amount = p.authAmount,
                    Timestamp = DateTimeOffset.UtcNow,
                    State = TransactionState.Captured
                };

                Trace.WriteLine($"authorize refund notification refundid:{p.id} trans:{info.TransactionID} idpayment:{info.ID} amount:{info.Amount}");

                OnTransaction?.Invoke(info);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"error processing refund notification {p.id}: {ex}");
            }
        }

        /// <summary>
        /// Example: "0aFF" gives {0x0A, 0xFF}. An odd length makes the last Substring throw, and a
        /// non-hex pair throws a format error; GetPaymentResult catches both.
        /// </summary>
        static byte[] GetHexBytes(string hex)
        {
            // HEX string to Byte[]
            return Enumerable.Range(0, hex.Length)
                            .Where(x => x % 2 == 0)
                            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                            .ToArray();
        }

        /// <summary>
        /// The ASCII bytes of the key string are the HMAC key as is; any non-ASCII character
        /// becomes '?'.
        /// </summary>
        private static byte[] KeyToBytes(string key)
        {
            return Encoding.ASCII.GetBytes(key);
        }
    }
}
