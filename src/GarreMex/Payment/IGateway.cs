using ACL.Net;

namespace GarreMex.Payment;

/// <summary>
/// The ways a customer can pay through a gateway.
/// </summary>
public enum PaymentMethod
{
    CreditCard
}

/// <summary>
/// A payment provider: starts payments and handles the provider's callbacks.
/// </summary>
public interface IGateway
{
    string Name { get; }

    string ProviderCode { get; }

    bool Active { get; }

    PaymentMethod[] PaymentMethods { get; }

    /// <summary>
    /// Told of each transaction that a callback reports.
    /// </summary>
    Action<TransactionInfo>? OnTransaction { set; }

    TransactionResult StartPayment(StartPaymentRequest request);

    /// <summary>
    /// Answers every request to the gateway's callback address.
    /// </summary>
    HttpResponse HandleCallback(HttpRequest request);
}

/// <summary>
/// A gateway that can void a transaction.
/// </summary>
public interface IVoidanceGateway
{
    TransactionResult StartVoidance(StartVoidanceRequest request);
}

/// <summary>
/// A gateway that can refund a transaction.
/// </summary>
public interface IRefundGateway
{
    TransactionResult StartRefund(StartRefundRequest request);
}
