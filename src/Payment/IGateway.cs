using System;

using ACL.Net;

namespace Payment
{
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
        /// Told of each transaction that a callback reports; always set by the engine.
        /// </summary>
        Action<TransactionInfo> OnTransaction { set; }

        /// <summary>
        /// Calls request.Forward with the address the customer goes on to.
        /// </summary>
        void StartPayment(StartPaymentRequest request);

        HttpResponse HandleCallback(HttpRequest request);
    }

    /// <summary>
    /// A gateway that can refund a transaction.
    /// </summary>
    public interface IRefundGateway
    {
        RefundResult StartRefund(StartRefundRequest request);
    }
}
