/*
 * Describes the available streaming scenes and which one is current; the fallback implementation
 * fails every call by throwing ActionFailedException with code ACTION_DISABLED instead of
 * returning a list.
 * Contract for reading the scene list from OBS, with cancellation.
 */
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Profiles;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core.Obs;

/// <summary>
/// Scene list + current scene.
/// </summary>
public sealed record ObsSceneList(IReadOnlyList<string> Scenes, string Current);

/// <summary>
/// OBS control surface for the PC runtime.
/// </summary>
public interface IObsControl
{
    Task<ObsSceneList> GetScenesAsync(CancellationToken ct);
}

internal sealed class NoObsControl : IObsControl
{
    public Task<ObsSceneList> GetScenesAsync(CancellationToken ct) =>
        throw new ActionFailedException("ACTION_DISABLED", "OBS control is not available on this PC.");
}
