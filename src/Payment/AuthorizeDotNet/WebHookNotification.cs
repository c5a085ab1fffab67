/*
 * Shape of the webhook JSON body that Gateway deserializes with Newtonsoft. Field names match the
 * JSON property names.
 */
namespace Payment.AuthorizeDotNet
{
    internal class WebHookNotification
    {
        public string notificationId;
        public string eventType;
        public string eventDate;
        public string webhookId;
        public PayLoad payload;
        public class PayLoad
        {
#pragma warning disable CA1720 // Identifier contains type name
            /// <summary>
            /// An int here, unlike the string transaction response code checked against "1" in
            /// StartRefund.
            /// </summary>
            public int responseCode;
#pragma warning restore CA1720 // Identifier contains type name
            public string authCode;
            public string avsResponse;
            public decimal authAmount;
#pragma warning disable CA1720 // Identifier contains type name
            public string entityName;
#pragma warning restore CA1720 // Identifier contains type name
            /// <summary>
            /// The transaction id that the event is about; for refund events this is the refund
            /// transaction.
            /// </summary>
            public string id;
            public string invoiceNumber;
        }
    }
}
