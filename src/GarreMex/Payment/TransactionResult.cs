namespace GarreMex.Payment;

/// <summary>
/// How a started transaction ended, or that it goes on elsewhere.
/// </summary>
public abstract record TransactionResult;

public record TransactionFailed(string Message) : TransactionResult;

/// <summary>
/// Handed on to the provider; its outcome comes later through the callback.
/// </summary>
public record TransactionDelegated : TransactionResult;

public record TransactionSucceeded(TransactionInfo Info, string Message) : TransactionResult;
