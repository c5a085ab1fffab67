namespace Payment
{
    /// <summary>
    /// What is paid, and by whom.
    /// </summary>
    public class PaymentInfo
    {
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// Starts a payment; the gateway calls Forward with the address the customer goes on to.
    /// </summary>
    public class StartPaymentRequest
    {
        public string IdPayment { get; set; }
        public PaymentInfo Info { get; set; }
        public string CallbackUrl { get; set; }
        public string ReturnUrl { get; set; }

        /// <summary>
        /// The address given to Forward, or null while none is.
        /// </summary>
        public string ForwardUrl { get; private set; }

        public void Forward(string url) => ForwardUrl = url;
    }

    /// <summary>
    /// Refunds Info.Amount of the transaction Info.OriginalTransactionID.
    /// </summary>
    public class StartRefundRequest
    {
        public string IdPayment { get; set; }
        public TransactionInfo Info { get; set; }
    }
}
