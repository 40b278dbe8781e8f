namespace PritaVel.Agent.Core;

/// <summary>Result of a change to a store: success, or the error the phone is answered with.</summary>
public sealed record StoreResult(bool Ok, ErrorInfo? Error = null)
{
    public static readonly StoreResult Success = new(true);
    public static StoreResult Fail(string code, string message) => new(false, new ErrorInfo(code, message));
}
