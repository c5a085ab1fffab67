namespace GarreMex.Payment;

public enum TransactionType
{
    Payment,
    Refund
}

public enum TransactionState
{
    PendingReview,
    Captured,
    Voided,
    Issue
}

/// <summary>
/// One transaction as a gateway reports it.
/// </summary>
public class TransactionInfo
{
    /// <summary>
    /// The payment's own id.
    /// </summary>
    public string? ID { get; set; }

    /// <summary>
    /// The provider's id of the transaction.
    /// </summary>
    public string? TransactionID { get; set; }
    public string? OriginalID { get; set; }
    public string? OriginalTransactionID { get; set; }
    public string? ProviderCode { get; set; }
    public TransactionType Type { get; set; }
    public TransactionState State { get; set; }
    public decimal Amount { get; set; }
    public string? Currency { get; set; }
    public string? Reason { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public CardVerificationDetails? Verification { get; set; }
    public ITransactionDetails? Details { get; set; }
}

/// <summary>
/// How the payment was made.
/// </summary>
public interface ITransactionDetails;

public record CreditCardDetails : ITransactionDetails
{
    public required string CardNumberLastDigits { get; init; }
    public string? CardHolder { get; init; }
    public string? CardCompany { get; init; }
    public string? CardExpiry { get; init; }
}

/// <summary>
/// The address (AVS) and cardholder authentication (CAVV) results of a card payment.
/// </summary>
public record CardVerificationDetails
{
    public string? AVS { get; set; }
    public string? CAVV { get; set; }
}
