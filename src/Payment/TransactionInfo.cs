using System;

namespace Payment
{
    public enum TransactionState
    {
        Authorized,
        Captured
    }

    /// <summary>
    /// One transaction as a gateway reports it.
    /// </summary>
    public class TransactionInfo
    {
        /// <summary>
        /// The payment's own id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The provider's id of the transaction.
        /// </summary>
        public string TransactionID { get; set; }
        public string OriginalTransactionID { get; set; }
        public TransactionState State { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public CreditCardDetails Details { get; set; }
    }

    public record CreditCardDetails(string CardNumberLastDigits, string CardHolder, string CardCompany, string CardExpiry);

    /// <summary>
    /// How a refund ended.
    /// </summary>
    public abstract record RefundResult;

    public record RefundSuccess(string TransactionID, decimal Amount, string Currency, string Message) : RefundResult;

    public record RefundFailed(string Message) : RefundResult;
}
