// Stand-in for the SDK's AuthorizeNet.Api.Contracts.V1: the requests and responses that the
// gateways and the sandbox stand-in exchange as JSON, with the members that they use.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AuthorizeNet.Api.Contracts.V1;

[JsonConverter(typeof(StringEnumConverter))]
public enum messageTypeEnum { Ok, Error }

[JsonConverter(typeof(StringEnumConverter))]
public enum ItemChoiceType { transactionKey }

public enum settingNameEnum { hostedPaymentPaymentOptions, hostedPaymentReturnOptions }

/// <summary>
/// Only four transaction types are declared here. The SDK's enum also has others, such as
/// priorAuthCaptureTransaction and captureOnlyTransaction.
/// </summary>
public enum transactionTypeEnum { authCaptureTransaction, authOnlyTransaction, voidTransaction, refundTransaction }

/// <summary>
/// Only six statuses are declared here. The SDK's enum also lists others, such as declined and
/// expired.
/// </summary>
public enum transactionStatusEnum
{
    authorizedPendingCapture,
    capturedPendingSettlement,
    voided,
    settledSuccessfully,
    refundPendingSettlement,
    refundSettledSuccessfully
}

public class merchantAuthenticationType
{
    public string name;
    public string Item;
    public ItemChoiceType ItemElementName;
}

public class ANetApiRequest
{
    public merchantAuthenticationType merchantAuthentication;
    public string refId;
}

public class ANetApiResponse
{
    public string refId;
    public messagesType messages;
}

public class messagesType
{
    public messageTypeEnum resultCode;
    public messagesTypeMessage[] message;
}

public class messagesTypeMessage
{
    public string code;
    public string text;
}

public class getMerchantDetailsRequest : ANetApiRequest { }

public class getMerchantDetailsResponse : ANetApiResponse
{
    public string merchantName;
    public string gatewayId;
    public processorType[] processors;
}

public class processorType
{
    public string name;
}

public class settingType
{
    public string settingName;
    public string settingValue;
}

public class getHostedPaymentPageRequest : ANetApiRequest
{
    public transactionRequestType transactionRequest;
    public settingType[] hostedPaymentSettings;
}

public class getHostedPaymentPageResponse : ANetApiResponse
{
    public string token;
}

public class transactionRequestType
{
    public string transactionType;
    public decimal amount;
    public paymentType payment;
    public string refTransId;
    public orderType order;
    public customerAddressType billTo;
}

public class orderType
{
    public string invoiceNumber;
    public string description;
}

public class customerAddressType
{
    public string firstName;
    public string lastName;
    public string address;
    public string city;
    public string state;
    public string zip;
    public string country;
}

/// <summary>
/// Item is a creditCardType in requests and a creditCardMaskedType in transaction details; each
/// travels under its own key, so it comes back as the class that was sent.
/// </summary>
public class paymentType
{
    [JsonIgnore]
    public object Item;

    [JsonProperty]
    private creditCardType creditCard { get => Item as creditCardType; set => Item ??= value; }

    [JsonProperty]
    private creditCardMaskedType creditCardMasked { get => Item as creditCardMaskedType; set => Item ??= value; }
}

public class creditCardType
{
    public string cardNumber;
    public string expirationDate;
}

public class creditCardMaskedType
{
    public string cardNumber;
    public string expirationDate;
    public string cardType;
}

public class getTransactionDetailsRequest : ANetApiRequest
{
    public string transId;
}

public class getTransactionDetailsResponse : ANetApiResponse
{
    public transactionDetailsType transaction;
}

public class transactionDetailsType
{
    public string transId;
    public string refTransId;
    public string transactionType;
    public string transactionStatus;
    public decimal authAmount;
    public decimal settleAmount;
    public orderType order;
    public paymentType payment;
    public string AVSResponse;
    public string CAVVResponse;
}

public class createTransactionRequest : ANetApiRequest
{
    public transactionRequestType transactionRequest;
}

public class createTransactionResponse : ANetApiResponse
{
    public transactionResponse transactionResponse;
}

public class transactionResponse
{
    public string responseCode;
    public string authCode;
    public string transId;
    public transactionResponseMessage[] messages;
    public transactionResponseError[] errors;
}

public class transactionResponseMessage
{
    public string code;
    public string description;
}

public class transactionResponseError
{
    public string errorCode;
    public string errorText;
}
