/*
 * Defines the result every action run produces, the exception executors throw to fail with a
 * specific error code, and the interface through which the engine hands an action to the executor
 * registered for its type.
 * Contract for running one action; it advertises which action type strings it handles.
 */
using System.Collections.Immutable;
using PritaVel.Agent.Core.Profiles;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core.Actions;

/// <summary>Uniform result of executing any action.</summary>
public sealed record ActionOutcome(bool Ok, ErrorInfo? Error = null)
{
    /// <summary>
    /// One shared instance serves every success, since an outcome with no error carries no other
    /// data.
    /// </summary>
    public static readonly ActionOutcome Success = new(true);
    public static ActionOutcome Fail(string code, string message) => new(false, new ErrorInfo(code, message));
}

/// <summary>Thrown by executors to fail an action with a protocol error code.</summary>
public sealed class ActionFailedException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

/// <summary>Executes one action payload.</summary>
/// <remarks>
/// Runs one validated action. The engine runs steps in plan order so multi order is deterministic.
/// </remarks>
public interface IActionExecutor
{
    /// <summary>Action types this executor handles ("key_press", …).</summary>
    IReadOnlyCollection<string> ActionTypes { get; }

    Task<ActionOutcome> ExecuteAsync(ActionDefinition action, CancellationToken ct);
}
