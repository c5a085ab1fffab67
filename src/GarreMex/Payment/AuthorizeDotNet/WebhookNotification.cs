/*
 * Holds one webhook notification as public fields that a name-matching JSON deserializer can fill,
 * and turns its dotted eventType string into a WebhookEventType. TryGetMappedEventType searches a
 * static table of string-to-enum pairs for an exact, case-sensitive match, and logs an error and
 * returns false when none is found. A new event kind needs both an enum member and a table entry.
 */
using System.Linq;
using ACL.Logging;
using Newtonsoft.Json;

namespace GarreMex.Payment.AuthorizeDotNet
{
    internal class WebhookNotification
    {
        public string? notificationId;
        public string? eventType;
        public string? eventDate;
        public string? webhookId;
        /// <summary>
        /// Null when the notification has no payload; nothing in this class reads it.
        /// </summary>
        public Payload? payload;

        public class Payload
        {
            /// <summary>
            /// The non-nullable value fields stay 0 when the key is absent, so a zero responseCode
            /// or authAmount cannot be told apart from a missing one.
            /// </summary>
            public int responseCode;
            public string? authCode;
            public string? avsResponse;
            public decimal authAmount;
            public string? entityName;
            public string? id;
            public string? invoiceNumber;
            public string? merchantReferenceId;
        }
        
        /// <summary>
        /// Records are reference types, so FirstOrDefault over this table yields null when nothing
        /// matches, which the lookup relies on.
        /// </summary>
        private record EventTypeMapping(string RawString, WebhookEventType Value);
        
        /// <summary>
        /// Table of all know mappings. If you need a new mapping, add it here
        /// </summary>
        private static readonly EventTypeMapping[] EventTypeMap =
        [
            new("net.authorize.customer.created", WebhookEventType.CustomerCreated),
            new("net.authorize.customer.deleted", WebhookEventType.CustomerDeleted),
            new("net.authorize.customer.updated", WebhookEventType.CustomerUpdated),
            new("net.authorize.customer.paymentProfile.created", WebhookEventType.CustomerPaymentProfileCreated),
            new("net.authorize.customer.paymentProfile.deleted", WebhookEventType.CustomerPaymentProfileDeleted),
            new("net.authorize.customer.paymentProfile.updated", WebhookEventType.CustomerPaymentProfileUpdated),
            new("net.authorize.customer.subscription.cancelled", WebhookEventType.CustomerSubscriptionCancelled),
            new("net.authorize.customer.subscription.created", WebhookEventType.CustomerSubscriptionCreated),
            new("net.authorize.customer.subscription.expired", WebhookEventType.CustomerSubscriptionExpired),
            new("net.authorize.customer.subscription.expiring", WebhookEventType.CustomerSubscriptionExpiring),
            new("net.authorize.customer.subscription.failed", WebhookEventType.CustomerSubscriptionFailed),
            new("net.authorize.customer.subscription.suspended", WebhookEventType.CustomerSubscriptionSuspended),
            new("net.authorize.customer.subscription.terminated", WebhookEventType.CustomerSubscriptionTerminated),
            new("net.authorize.customer.subscription.updated", WebhookEventType.CustomerSubscriptionUpdated),
            new("net.authorize.payment.authcapture.created", WebhookEventType.PaymentAuthcaptureCreated),
            new("net.authorize.payment.authorization.created", WebhookEventType.PaymentAuthorizationCreated),
            new("net.authorize.payment.capture.created", WebhookEventType.PaymentCaptureCreated),
            new("net.authorize.payment.fraud.approved", WebhookEventType.PaymentFraudApproved),
            new("net.authorize.payment.fraud.declined", WebhookEventType.PaymentFraudDeclined),
            new("net.authorize.payment.fraud.held", WebhookEventType.PaymentFraudHeld),
            new("net.authorize.payment.priorAuthCapture.created", WebhookEventType.PaymentPriorAuthCaptureCreated),
            new("net.authorize.payment.refund.created", WebhookEventType.PaymentRefundCreated),
            new("net.authorize.payment.void.created", WebhookEventType.PaymentVoidCreated)
        ];

        /// <summary>
        /// Succeeds only on an exact string match: "net.authorize.payment.void.created" gives
        /// PaymentVoidCreated and true, while a different casing, an unknown string or a null
        /// eventType gives false.
        /// </summary>
        public bool TryGetMappedEventType(out WebhookEventType type)
        {
            // C# requires the out value to be set on every path; CustomerCreated is just a
            // placeholder here, so callers must check the returned bool first.
            type = WebhookEventType.CustomerCreated;
            // A linear scan over the table where the first match wins, so a duplicated raw string
            // would make its later entry unreachable.
            var match = EventTypeMap.FirstOrDefault(entry => entry.RawString == this.eventType);
            if (match == null)
            {
                // Null is written as "[null]" so the log line still shows which case failed.
                Log.Error($"could not map authorize event type {eventType ?? "[null]"}");
                return false;
            }
            type = match.Value;
            return true;
        }
    }
}
