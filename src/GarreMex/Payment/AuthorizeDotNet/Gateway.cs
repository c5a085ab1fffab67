/*
 * Connects the payment engine to Authorize.Net through the SDK's request controllers. StartPayment
 * calls GetPaymentFormUrl, which obtains a hosted payment page token and forwards the client to
 * this gateway's own callback URL with that token and its length. HandleCallback answers that
 * request with a form that posts the token to the service's payment page. Callback requests
 * without a token are treated as webhook notifications: they are copied, checked against an
 * HMAC-SHA512 signature on a pool thread, turned into a TransactionInfo, enriched with transaction
 * details and passed to OnTransaction. Voids and refunds go out as createTransaction requests,
 * with credentials and environment read from Config.Default.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ACL.Logging;
using ACL.Sys;
using ACL.Net;
using Newtonsoft.Json;

using AuthorizeNet.Api.Contracts.V1;
using AuthorizeNet.Api.Controllers;
using AuthorizeNet.Api.Controllers.Bases;

using GarreMex.Payment;

namespace GarreMex.Payment.AuthorizeDotNet;

/// <summary>
/// rewrite for authorize.net new rest API
/// </summary>
public class Gateway : IGateway, IVoidanceGateway, IRefundGateway
{

    #region strings and token transferrals
    /// <summary>
    /// Query parameter names shared by GetPaymentFormUrl, which writes them into the callback URL,
    /// and HandleCallback, which reads them back; the presence of the token parameter is what
    /// separates a payment page request from a webhook notification.
    /// </summary>
    private const string TokenParam = "token";
    private const string TokenParamLen = "tpl";
    #endregion

    # region IGateway implementattion

    /// <summary>
    /// toString'ed name
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// gateway is active
    /// </summary>
    public bool Active => Config.Default.Active;

    /// <summary>
    /// supported payment methods; right now, just credit card
    /// </summary>
    public PaymentMethod[] PaymentMethods => [PaymentMethod.CreditCard];

    /// <summary>
    /// displayable id
    /// </summary>
    public string Name => "Authorize.Net";

    /// <summary>
    /// models the provider code
    /// </summary>
    public string ProviderCode => "authorizenet";

    /// <summary>
    /// Receives every TransactionInfo built from a webhook notification, called on a thread-pool
    /// thread; when no handler is set, the result is built and then dropped.
    /// </summary>
    public Action<TransactionInfo>? OnTransaction { private get; set; }

    /// <summary>
    /// Uses the given config's credentials and environment, and logs the merchant name, gateway id
    /// and processor names only when the result code is Ok; the raw response, which may be null or
    /// a failure, is returned for the caller to inspect.
    /// </summary>
    public static getMerchantDetailsResponse? GetMerchantDetails(Config config)
    {
        var merchantDetailsRequest = new getMerchantDetailsRequest
        {
            merchantAuthentication = config.GetMerchantAuthentication()
        };
        var controller = new getMerchantDetailsController(merchantDetailsRequest);
        controller.Execute(config.Environment);
        var response = controller.GetApiResponse();

        if (response == null)
        {
            Log.Error("Null Response.");
        }
        else if (response.messages.resultCode == messageTypeEnum.Ok)
        {
            Log.Info($"BaseURL: {config.Environment.BaseUrl}\nMerchant Name: {response.merchantName}\nGateway ID: {response.gatewayId}\nProcessors: {string.Join("; ", response.processors.Select(p => p.name))}");
        }
        else
        {
            Log.Error("Failed to get merchant details.");
        }
        return response;
    }

    #endregion

    #region static methods for creating and getting requests and responses and handling callbacks

    /// <summary>
    /// get a token for a payment page to be displayed, use (Common.)idempotency key as idPayment 
    /// see callback below for usage samples
    /// </summary>
    /// <param name="idPayment"></param>
    /// <param name="info"></param>
    /// <param name="returnUrl"></param>
    /// <param name="cancelUrl"></param>
    /// <param name="config"></param>
    /// <returns>(token, result message)</returns>
    private static(string? token, string resultMessage) GetAcceptPaymentPageToken(string idPayment, PaymentInfo info, string returnUrl, string cancelUrl, string? merchantName = null, Config? config = null)
    {
        // Serialized into the return options, so the hosted page gets showReceipt set to true.
        const bool showReceipt = true;

        // Callers that pass no config get the process-wide default, which holds the credentials,
        // environment and signature key.
        config ??= Config.Default;
        // notification settings are merchant specific and configured from the gateway account or using the SetupHostedNotifications sample

        settingType getSetting(settingNameEnum key, object value)
        {
            // Each setting value is the JSON text of the given object under the enum member's
            // name, e.g. new { isPayPalEnabled = false } becomes {"isPayPalEnabled":false}.
            return new()
            {
                settingName = key.ToString(),
                settingValue = JsonConvert.SerializeObject(value)
            };
        }


        // Two page settings: PayPal switched off, and return options that label the two buttons
        // "Continue" and "Cancel" and point them at returnUrl and cancelUrl.
        var hostedPaymentSettings = new[] {

            //disable store forward and pay pal
            getSetting(settingNameEnum.hostedPaymentPaymentOptions, new { isPayPalEnabled = false }),

                getSetting (
                    settingNameEnum.hostedPaymentReturnOptions,
                    new {
                        showReceipt,
                        url = returnUrl,
                        urlText = "Continue",
                        cancelUrl = cancelUrl,
                        cancelUrlText = "Cancel"
                    }
                )
        };

        // Authorizes and captures in one step; invoice, description and bill-to address are copied
        // from PaymentInfo without any checks here.
        var transactionRequest = new transactionRequestType()
        {
            transactionType = transactionTypeEnum.authCaptureTransaction.ToString(), // capturing and authorizing.
            amount = info.Amount,
            order = new orderType()
            {
                invoiceNumber = info.InvoiceNumber,
                description = info.Description
            },
            billTo = new customerAddressType()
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

        // refId carries idPayment; ProcessTransaction later takes the payment id from the
        // notification payload's merchantReferenceId.
        var request = new getHostedPaymentPageRequest
        {
            transactionRequest = transactionRequest,
            hostedPaymentSettings = hostedPaymentSettings,
            merchantAuthentication = config.GetMerchantAuthentication(),
            refId = idPayment
        };

        // instantiate the controller that will call the service
        var controller = new getHostedPaymentPageController(request);
        // Execute makes the remote call; its outcome is read afterwards from the controller by
        // UnwrapErrors.
        controller.Execute(config.Environment);

        // The token is null when the call failed or its result code was not Ok; resultMessage then
        // carries the formatted first service message for the caller.
        var token = UnwrapErrors(controller, out var resultMessage)?.token;
        if(token != null) Log.Info("got token: "+token);
        return (token, resultMessage);
    } //getAcceptPaymentPageToken

    /// <summary>
    /// unwrap service api calls
    /// </summary>
    /// <param name="controller"></param>
    /// <typeparam name="TQ"></typeparam>
    /// <typeparam name="TS"></typeparam>
    /// <returns></returns>
    private static TS? UnwrapErrors<TQ, TS>(ApiOperationBase<TQ, TS> controller, out string resultMessage) where TQ : ANetApiRequest where TS : ANetApiResponse
    {

        // Returns the typed response only when its result code is Ok, otherwise default, and
        // always sets resultMessage from the first message only. A null API response means the
        // controller produced an error response instead, which is logged as an error; a response
        // with a non-Ok code is logged as a warning.
        var response = controller.GetApiResponse();
        if (response == null)
        {
            // When the error response or its messages are missing, message stays null and the text
            // becomes "unknown error".
            var message = controller.GetErrorResponse()?.messages?.message[0];
            resultMessage = FormatMessage(message, "error");
            Log.Error(resultMessage);
            return default;
        }

        var messages = response.messages;
        var message0 = messages?.message[0];
        if (messages == null || messages.resultCode != messageTypeEnum.Ok)
        {
            resultMessage = FormatMessage(message0, "error");
            Log.Warning(resultMessage);
            return default;
        }

        resultMessage = FormatMessage(message0, "ok");
        Log.Info(resultMessage);
        return response;
    }

    /// <summary>
    /// Example: a message with code X and text Y under status "ok" gives "ok (X): Y"; a null
    /// message gives "unknown ok".
    /// </summary>
    private static string FormatMessage(messagesTypeMessage? message, string status)
    {
        if(message == null) return "unknown " + status;
        return $"{status} ({message.code}): {message.text}";
    }

    /// <summary>
    /// get the form url for an initial payment
    /// </summary>
    /// <param name="request"></param>
    /// <param name="resultMessage"></param>
    /// <returns></returns>
    public static string? GetPaymentFormUrl(StartPaymentRequest request, out string resultMessage)
    {
        // Builds the URL the client is forwarded to for a new payment, returning null with
        // resultMessage set when no token could be obtained.
        var info = request.Info;

        var returnUrl = request.ReturnUrl;
        // Only ampersands are escaped, so a return URL ending in "?a=1&b=2" is sent as
        // "?a=1%26b=2"; every other character is left as it is.
        if(returnUrl.Contains('&')) returnUrl = returnUrl.Replace("&", "%26");

        // The same return URL serves as both the continue and the cancel target, so both buttons
        // on the hosted page lead to the same place.
        var cancelUrl = returnUrl;
        var agreeUrl = returnUrl;

        Log.Info($"getpaymentform id:{request.IdPayment} return:{agreeUrl} cancel:{cancelUrl}");

        var config = Config.Default;
        (var token, resultMessage) = GetAcceptPaymentPageToken(request.IdPayment, info, agreeUrl, cancelUrl, config: config);
        if (token == null)
        {
            Log.Error("did not get token");
            return null;
        }

        // The token is URL-encoded for the query, while its length is taken before encoding so
        // that HandleCallback can compare it with the decoded value.
        var encoded = WebUtility.UrlEncode(token);
        // For example, a 10-character token gives "?tpl=10&token=..." after the callback URL,
        // which routes the browser back into HandleCallback.
        var url = $"{request.CallbackUrl}?{TokenParamLen}={token.Length}&{TokenParam}={encoded}";
        return url;
    } //getPaymentForm

    /// <summary>
    /// Builds a POST form to the environment's /payment/payment path whose only field is the token
    /// and wraps it with Tools.GetFormSubmitPage. A length mismatch is only logged as a warning;
    /// the form is built anyway, and a tpl that is not a number skips the check.
    /// </summary>
    public static string? GetPaymentForm(string token, string tpl)
    {
        if(int.TryParse(tpl, out var expectedLength) && token.Length != expectedLength) Log.Warning($"authorize get payment form error checking tpl:{tpl} <> len:{expectedLength} for token:{token}");
        else Log.Info("authorize get payment form tpl:" + tpl+" token:"+token);
        var config = Config.Default;
        var baseUrl = config.Environment.BaseUrl;
        var html = Tools.GetPostFormHtml(baseUrl + "/payment/payment", [(TokenParam, token)]);
        return Tools.GetFormSubmitPage(html);
    } // getPaymentForm

    /// <summary>
    /// Returns null when the call failed or the response has no transaction; StartRefund uses it
    /// for the original card data and GetMoreDetails to enrich notifications.
    /// </summary>
    public static getTransactionDetailsResponse? GetTransactionDetails(Config config, string transactionId)
    {
        var getRequest = new getTransactionDetailsRequest()
        {
            merchantAuthentication = config.GetMerchantAuthentication(),
            transId = transactionId
        };

        var controller = new getTransactionDetailsController(getRequest);
        controller.Execute(config.Environment);

        var result = UnwrapErrors(controller, out var resultMessage);
        var details = result?.transaction;
        if (details == null)
        {
            Log.Error("no transaction details for otherwise ok id " + transactionId);
            return null;
        }
        else
        {
            Log.Info($"transaction id:{details.transId} type:{details.transactionType} status:{details.transactionStatus} amount:{details.authAmount} settled:{details.settleAmount}");
        }
        return result;
    }

    /// <summary>
    /// authorize and capture payment
    /// can be used as a test
    /// </summary>
    /// <param name="amount"></param>
    /// <returns></returns>
    public static ANetApiResponse? AuthorizeAndCaptureTest(Config config, decimal amount, bool capture = true)
    {
        var creditCard = new creditCardType
        {
            cardNumber = "4111111111111111",
            expirationDate = "1028"
        };

        var paymentType = new paymentType { Item = creditCard };

        var transactionType = capture ? transactionTypeEnum.authCaptureTransaction : transactionTypeEnum.authOnlyTransaction;
        var transactionRequest = new transactionRequestType
        {
            transactionType = transactionType.ToString(),
            amount = amount,
            payment = paymentType
        };

        var createRequest = new createTransactionRequest
        {
            transactionRequest = transactionRequest,
            merchantAuthentication = config.GetMerchantAuthentication()
        };

        var controller = new createTransactionController(createRequest);
        controller.Execute(config.Environment);

        var response = controller.GetApiResponse();

        // validate response
        if (response != null)
        {
            // With an Ok result code, the presence of transactionResponse.messages marks an
            // approved transaction; without them the first transaction error, if any, is printed
            // instead.
            if (response.messages.resultCode == messageTypeEnum.Ok)
            {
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
                // A failed call may carry transaction-level errors or only the top-level message;
                // only the first entry of either is printed.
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

    #endregion

    #region implementation of interfaces IGateway, IVoidanceGateway, IRefundGateway

    /// <summary>
    /// puts up a delegation to the hosted payment page
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public TransactionResult StartPayment(StartPaymentRequest request)
    {
        // No money moves here: the client is forwarded to the hosted page, and the outcome arrives
        // later as a notification through HandleCallback and OnTransaction.
        var payUrl = GetPaymentFormUrl(request, out var resultMessage);
        if (payUrl == null)
        {
            return new TransactionFailed(resultMessage);
        }
        request.Forward(payUrl);

        return new TransactionDelegated();
    } //startPayment

    /// <summary>
    /// handle the void request 
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public TransactionResult StartVoidance(StartVoidanceRequest request)
    {
        // A void refers to the original transaction id; the reason travels as the order
        // description and request.Info.ID as the refId.
        var config = Config.Default;
        var transactionId = request.Info.TransactionID;

        try
        {
            var transactionRequest = new transactionRequestType();
            transactionRequest.transactionType = transactionTypeEnum.voidTransaction.ToString();
            transactionRequest.refTransId = transactionId;
            transactionRequest.order = new orderType
            {
                description = request.Info.Reason
            };

            var createRequest = new createTransactionRequest 
            {
                transactionRequest = transactionRequest,
                merchantAuthentication = config.GetMerchantAuthentication(),
                refId = request.Info.ID
            };
            var controller = new createTransactionController(createRequest);
            controller.Execute(config.Environment);

            // A failed call or a non-Ok result code ends here with the formatted service message.
            var response = UnwrapErrors(controller, out var resultMessage);
            if (response == null)
            {                
                return new TransactionFailed(resultMessage);
            }
            var tResponse = response.transactionResponse;
            // Only response code "1" counts as success; any other code, or a missing
            // transactionResponse, falls through to the failure path with the first error text.
            if(tResponse?.responseCode == "1") // success 
            {
                Log.Info("authorize void ok for transaction "+transactionId + " "+ resultMessage);
                // ID comes from response.refId, which echoes the request.Info.ID sent as refId.
                return new TransactionSucceeded(new TransactionInfo() {
                    ID = response.refId,
                    TransactionID = tResponse.transId,
                    ProviderCode = ProviderCode,
                    Reason = request.Info.Reason,
                    Timestamp = DateTimeOffset.UtcNow,
                    State = TransactionState.Voided
                }, resultMessage);
            }
            // error
            var errmsg = tResponse?.errors?[0]?.errorText ?? "unknown error";
            Log.Warning($"authorize void failed for transaction {transactionId} code:{tResponse?.responseCode} text:{errmsg}");
            return new TransactionFailed("transaction status (" + tResponse?.responseCode + "): " + errmsg);
        }
        catch (Exception ex)
        {
            // Exceptions raised while building or executing the request become a TransactionFailed
            // carrying the exception message.
            Log.Error(ex, "authorize refund error for transaction " + request.Info.TransactionID);
            return new TransactionFailed(ex.Message);
        }
    } //startVoidance


    /// <summary>
    /// starts a refund for an existing transaction. 
    /// this will only work if the card did not change.
    /// needed: amount & original transactionid
    /// </summary>
    /// <param name="request"></param>
    public TransactionResult StartRefund(StartRefundRequest request)
    {
        // A refund needs the original transaction id and the card it was paid with, so the
        // original transaction's details are fetched first.
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var refTransaction = request.Info.OriginalTransactionID;
        if(string.IsNullOrEmpty(refTransaction)) 
        {
            return new TransactionFailed("no transactionID given for refund");
        }

        var config = Config.Default;
        try
        {
            var amount = request.Info.Amount;
            // Get original transaction details
            var results = GetTransactionDetails(config, refTransaction);
            var originalTransaction = results?.transaction;
            if(originalTransaction == null)
            {
                return new TransactionFailed("no transaction details found for " + refTransaction + " - cannot get original transaction details");
            }

            // The as-cast yields null for any payment item other than a masked credit card, and
            // that case is rejected.
            var creditCardResponse = originalTransaction?.payment?.Item as creditCardMaskedType;
            if (creditCardResponse == null)
            {
                return new TransactionFailed("transaction " + refTransaction + " was not a credit card transaction - refund not implemented");
            }

            // The card number and expiry are copied as returned by the details call and sent back
            // together with refTransId.
            var transactionRequest = new transactionRequestType()
            {
                transactionType = transactionTypeEnum.refundTransaction.ToString(),    // refund type
                amount = amount,
                payment = new paymentType
                {
                    Item = new creditCardType
                    {
                        cardNumber = creditCardResponse.cardNumber,
                        expirationDate = creditCardResponse.expirationDate
                    }
                },
                refTransId = refTransaction,
                order = new orderType
                {
                    description = request.Info.Reason
                }
            };

            // refId is request.IdPayment, and the succeeded result reuses it as its ID.
            var createRequest = new createTransactionRequest
            {
                transactionRequest = transactionRequest,
                merchantAuthentication = config.GetMerchantAuthentication(),
                refId = request.IdPayment // must be unique
            };

            var controller = new createTransactionController(createRequest);
            controller.Execute(config.Environment);

            var response = UnwrapErrors(controller, out var resultMessage);
            if (response == null)
            {
                return new TransactionFailed(resultMessage);
            }

            var tResponse = response.transactionResponse;
            // 1 = ok
            if (tResponse?.responseCode == "1")
            {
                Log.Info($"authorize refund ok for transaction {refTransaction} refund:{tResponse.transId} amount {amount} {resultMessage}" );
                 // The refund is reported as a Captured transaction of type Refund with the
                 // requested amount and currency, linked to the original ids from the request.
                 return new TransactionSucceeded(new TransactionInfo()
                {
                    ID = request.IdPayment,
                    TransactionID = tResponse.transId,
                    OriginalID = request.Info.OriginalID,
                    OriginalTransactionID = request.Info.OriginalTransactionID,
                    ProviderCode = ProviderCode,
                    Type = TransactionType.Refund,
                    Reason = request.Info.Reason,
                    Timestamp = DateTimeOffset.UtcNow,
                    State = TransactionState.Captured,
                    Amount = amount,
                    Currency = request.Info.Currency
                }, resultMessage);
            }
            // Any other outcome reports the first transaction error text, or "unknown error" when
            // there is none.
            var errmsg = tResponse?.errors?[0]?.errorText ?? "unknown error";
            Log.Warning($"authorize refund failed for transaction {refTransaction} code:{tResponse?.responseCode} text:{errmsg}");
            return new TransactionFailed("transaction status (" + tResponse?.responseCode + "): " + errmsg);
        } //startRefund's try
        catch (Exception ex)
        {
            Log.Error(ex,"authorize refund error for transaction "+refTransaction);
            return new TransactionFailed(ex.Message);
        }
    } //startRefund


    /// <summary>
    /// handles callbacks for notifications and hosted payment pages
    /// </summary>
    /// <param name="request"></param>
    public HttpResponse HandleCallback(HttpRequest request)
    {
        // Requests carrying a token come from the forward set up by GetPaymentFormUrl; any other
        // request is handled as a webhook notification.
        var token = request[TokenParam];
        if (token != null)
        {
            // hosted payment form
            var html = GetPaymentForm(token, request[TokenParamLen]!);
            return new(html);
        }
        else
        {
            // notification

            // request is closed by http server on exit here => copy
            var notification = request.ContentText;
            // Body and signature header are both read before the work is queued because the
            // request is closed once this method returns.
            var signature = request.GetHeaderVal(HttpHeaderFields.PrepareKeyForHeader("X-ANET-Signature"))!;
            // Validation and processing run in the background, so the sender gets "ok" whatever
            // the signature check or processing later decides; exceptions there are only logged.
            ThreadPool.QueueUserWorkItem( _ => 
            {
                try {
                    ProcessTransaction(notification, signature);  
                } catch(Exception ex) {
                    Log.Error(ex, "error processing "+notification+":");
                }
            });
            return new("ok");
        }

    } //handleCallback

    /// <summary>
    /// The result is the 64-byte HMAC that ValidateSignature compares with the hex digest from the
    /// header.
    /// </summary>
    static byte[] GetMessageHash(string message, byte[] keyBytes)
    {
        // HMAC-SHA512 over the UTF-8 bytes of the body, keyed with the ASCII bytes of the
        // configured signature key.
        using var hmac = new HMACSHA512(keyBytes);
        var utf8 = new UTF8Encoding();
        var messageBytes = utf8.GetBytes(message);
        var hash = hmac.ComputeHash(messageBytes);
        return hash;
    }

    /// <summary>
    /// Accepts a notification only if a signature key is configured, the header starts with the
    /// lowercase prefix "sha512=", and the hex after it decodes to the same bytes as the HMAC of
    /// the raw body. Each rejection logs the full body.
    /// </summary>
    bool ValidateSignature(string text, string signature)
    {
        var key = Config.Default.SignatureKey;

        if (string.IsNullOrEmpty(key))
        {
            Log.Error($"error processing {text}: no signature key found in config, cannot validate signature");
            return false;
        }

        const string prefix = "sha512=";
        if (!signature.StartsWith(prefix))
        {
            Log.Error($"error processing {text}: no prefix {prefix} on signature {signature}");
            return false;
        }

        // For "sha512=A1FF..." the part after the prefix is decoded pairwise into 0xA1, 0xFF and
        // so on; hex digits are accepted in either case.
        var receivedhash = GetHexBytes(signature[prefix.Length..]);

        var expectedHash = GetMessageHash(text, KeyToBytes(key));

        if (!Tools.BytesAreEqual(receivedhash, expectedHash))
        {
            Log.Error($"error processing {text}: signature mismatch between message and signature " + signature);
            return false;
        }
        return true;
     } //validateSignature

    /// <summary>
    /// Order matters: the signature is checked on the raw text before anything is parsed. Event
    /// names that TryGetMappedEventType cannot map are dropped silently, while mapped but unhandled
    /// events are reported with state Issue.
    /// </summary>
    private void ProcessTransaction(string text, string signature)
    {
        if(!ValidateSignature(text, signature)) {
            return;
        }

        // process notification
        // notification types: https://developer.authorize.net/support/hosted_payment_form/documentation/#notificationTypes

        Log.Info(text);
        // A body that deserializes to null or lacks a payload is logged and dropped.
        var notification = JsonConvert.DeserializeObject<WebhookNotification>(text);
        var payLoad = notification?.payload;
        if (notification == null || payLoad == null)
        {
            Log.Error("error deserializing authorize webhook notification: " + text);
            return;
        }

        var idPayment = payLoad.merchantReferenceId;

        Log.Info($"parsed webhook notification {notification.eventType}\n    idpayment: {idPayment}\n    transid: {payLoad.id}\n    amount: {payLoad.authAmount}\n    result: {payLoad.responseCode}\n    avs: {payLoad.avsResponse}\n    code: {payLoad.authCode}");

        if (!notification.TryGetMappedEventType(out var evt))
        {
            return;
        }
        // Captures, refunds and fraud approvals become Captured, voids and fraud declines become
        // Voided, and fraud holds become PendingReview; any other mapped event is logged and gets
        // Issue.
        TransactionInfo? result = new()
        {
            ID = idPayment,
            TransactionID = payLoad.id,
            ProviderCode = ProviderCode,
            Timestamp = DateTimeOffset.UtcNow,
            State = evt switch
            {
                WebhookEventType.PaymentVoidCreated => TransactionState.Voided,
                WebhookEventType.PaymentAuthcaptureCreated => TransactionState.Captured,
                WebhookEventType.PaymentRefundCreated => TransactionState.Captured,
                WebhookEventType.PaymentFraudHeld => TransactionState.PendingReview,
                WebhookEventType.PaymentFraudApproved => TransactionState.Captured,
                WebhookEventType.PaymentFraudDeclined => TransactionState.Voided,
                _ => Log.Info($"failing unhandled Authorize.net event type {evt}::{notification.eventType}", TransactionState.Issue)
            },
            Amount = payLoad.authAmount,
            Verification = new CardVerificationDetails()
            {
                AVS = payLoad.avsResponse,
            }
        };

        // Type is set before GetMoreDetails because that method copies the order description into
        // Reason only for refunds.
        if(evt == WebhookEventType.PaymentRefundCreated)
        {
            result.Type = TransactionType.Refund;
        }

        // Enriches result in place; if the details call fails, the result is still delivered with
        // the notification data alone.
        GetMoreDetails(payLoad.id, result);
        OnTransaction?.Invoke(result);
    } //processTransaction


    /// <summary>
    /// if the webhook did not set all the details we need, get them from the original transaction
    /// </summary>
    private void GetMoreDetails(string id, TransactionInfo info)
    {
        // Fills fields of info in place from a fresh transaction details call and returns silently
        // after logging on any failure; fields set before a failure stay set.
        if (id == null) {
            Log.Error("cannot get more transaction details, no id was provided");
            return;
        }
        try
        {
            var result = GetTransactionDetails(Config.Default, id);
            if (result == null) {
                Log.Error("did not get transaction details for transid: " + id);
                return;
            }
            // refTransId holds the transaction this one refers to, e.g. the original payment of a
            // refund.
            info.OriginalTransactionID = result.transaction.refTransId;
            if(info.Type == TransactionType.Refund)
            {
                // we needed the order for refunds, and it gets lost otherwise
                info.Reason = result.transaction.order.description;
            }

            // An existing Verification object is kept and its AVS value is overwritten with the
            // details value; a Verification of another type is left untouched.
            var details = info.Verification ??= new CardVerificationDetails();
            if(details is CardVerificationDetails cvd)
            {
                cvd.AVS = result.transaction.AVSResponse;
                cvd.CAVV = result.transaction.CAVVResponse;
            }

            // A null payment item clears Details, a masked card maps to CreditCardDetails, and any
            // other item type is logged and gives null.
            info.Details = result.transaction.payment?.Item switch {
                null => null,
                creditCardMaskedType c => new CreditCardDetails()
                {
                    CardNumberLastDigits = c.cardNumber!,
                    CardHolder = null,
                    CardCompany = c.cardType,
                    CardExpiry = c.expirationDate
                },
                var rest => Log.Info($"not parsing unhandled transaction payment item of type {rest.GetType()}", (ITransactionDetails?)null)
            };

        }
        catch (Exception ex)
        {
            Log.Error(ex, "cannot get transaction details for transid:"+id+":");
            return;
        }
    } //getMoreDetails
    #endregion

    # region helper lame functions 
    /// <summary>
    /// convert hex string to bytes
    /// </summary>
    private static byte[] GetHexBytes(string hex) {

        // Every even index starts a two-character pair parsed in base 16, e.g. "a1ff" gives [0xA1,
        // 0xFF]; an odd-length string throws on the last pair, and non-hex characters throw a
        // FormatException.
        return Enumerable.Range(0, hex.Length)
                         .Where(x => x % 2 == 0)
                         .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                         .ToArray();
    }

    /// <summary>
    /// the signature key as ascii bytes
    /// </summary>
    private static byte[] KeyToBytes(string key) {
        // Encoding.ASCII turns any non-ASCII character into '?', so such keys yield a different
        // HMAC key.
        return Encoding.ASCII.GetBytes(key);
    }

    #endregion 
} // class
