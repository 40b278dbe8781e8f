/*
 * Reason code strings for error responses; each value is its constant's name written in upper
 * snake case.
 */
namespace PritaVel.Agent.Core;

/// <summary>Stable machine-readable reason codes carried by <c>error</c> responses.</summary>
public static class ErrorCodes
{
    public const string ProtocolVersion = "PROTOCOL_VERSION";
    public const string Unauthenticated = "UNAUTHENTICATED";
    public const string PairingFailed = "PAIRING_FAILED";
    public const string PairingLocked = "PAIRING_LOCKED";
    public const string ValidationFailed = "VALIDATION_FAILED";
    public const string Conflict = "CONFLICT";
    public const string NotFound = "NOT_FOUND";
    /// <summary>
    /// These codes separate a generic action failure from a missing target, an elevated block and a
    /// disabled action.
    /// </summary>
    public const string ActionFailed = "ACTION_FAILED";
    public const string ActionTargetNotFound = "ACTION_TARGET_NOT_FOUND";
    public const string ActionBlockedElevated = "ACTION_BLOCKED_ELEVATED";
    public const string ActionDisabled = "ACTION_DISABLED";
    public const string RateLimited = "RATE_LIMITED";
    public const string Internal = "INTERNAL";
}
