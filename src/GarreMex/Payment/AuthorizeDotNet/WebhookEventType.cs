/*
 * Lists the webhook event kinds that WebhookNotification.TryGetMappedEventType can return; every
 * member has exactly one raw event string in that method's mapping table.
 */
namespace GarreMex.Payment.AuthorizeDotNet;

internal enum WebhookEventType
{
    /// <summary>
    /// First member, numeric value 0; TryGetMappedEventType also sets it as the out value on
    /// failure, so it means nothing unless the method returned true.
    /// </summary>
    CustomerCreated,

    CustomerDeleted,

    CustomerUpdated,

    CustomerPaymentProfileCreated,

    CustomerPaymentProfileDeleted,

    CustomerPaymentProfileUpdated,

    CustomerSubscriptionCancelled,

    CustomerSubscriptionCreated,

    CustomerSubscriptionExpired,

    CustomerSubscriptionExpiring,

    CustomerSubscriptionFailed,

    CustomerSubscriptionSuspended,

    CustomerSubscriptionTerminated,

    CustomerSubscriptionUpdated,

    PaymentAuthcaptureCreated,

    PaymentAuthorizationCreated,

    PaymentCaptureCreated,

    PaymentFraudApproved,

    PaymentFraudDeclined,

    PaymentFraudHeld,

    PaymentPriorAuthCaptureCreated,

    PaymentRefundCreated,

    PaymentVoidCreated
}
