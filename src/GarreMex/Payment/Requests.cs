namespace GarreMex.Payment;

/// <summary>
/// What is paid, and by whom.
/// </summary>
public class PaymentInfo
{
    public decimal Amount { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? Description { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Street { get; set; }
    public string? ZipCode { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
}

/// <summary>
/// Starts a payment; the gateway calls Forward with the address the customer goes on to.
/// </summary>
public class StartPaymentRequest
{
    public required string IdPayment { get; init; }
    public required PaymentInfo Info { get; init; }

    /// <summary>
    /// The gateway's callback address, which the provider's pages and notifications come back to.
    /// </summary>
    public required string CallbackUrl { get; init; }

    /// <summary>
    /// Where the customer returns once the payment is done or cancelled.
    /// </summary>
    public required string ReturnUrl { get; init; }

    /// <summary>
    /// The address given to Forward, or null while none is.
    /// </summary>
    public string? ForwardUrl { get; private set; }

    public void Forward(string url) => ForwardUrl = url;
}

/// <summary>
/// Voids the transaction Info.TransactionID.
/// </summary>
public class StartVoidanceRequest
{
    public required TransactionInfo Info { get; init; }
}

/// <summary>
/// Refunds Info.Amount of the transaction Info.OriginalTransactionID.
/// </summary>
public class StartRefundRequest
{
    public required string IdPayment { get; init; }
    public required TransactionInfo Info { get; init; }
}
