/*
 * Carries out "obs" actions by turning the action's Command into an obs-websocket request through
 * the shared ObsClient, and reports success once OBS accepts it. Only a switchScene that OBS
 * itself answers with not-found becomes a failed outcome; every other ActionFailedException passes
 * to the caller.
 */
using System.Collections.Generic;
using System.Text.Json;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Profiles;

namespace PritaVel.Agent.Windows.Obs;

/// <summary>
/// Runs deck buttons that drive OBS: switching scenes and toggling streaming and recording.
/// </summary>
public sealed class ObsExecutor : IActionExecutor
{
    private readonly ObsClient _obs;

    public IReadOnlyCollection<string> ActionTypes { get; }

    public ObsExecutor(ObsClient obs)
    {
        _obs = obs;
        ActionTypes = ["obs"];
    }

    public async Task<ActionOutcome> ExecuteAsync(ActionDefinition a, CancellationToken ct)
    {
        switch (a.Command)
        {
            case "switchScene":
                try
                {
                    // The returned document is disposed at once; only OBS's acceptance matters
                    // here.
                    using var _ = await _obs.RequestAsync("SetCurrentProgramScene",
                        w => w.WriteString("sceneName", a.Scene), ct).ConfigureAwait(false);
                }
                catch (ActionFailedException e) when (e.Code == "ACTION_TARGET_NOT_FOUND" && e.Data.Count > 0)
                {
                    // The scene was renamed in OBS after the deck was built.
                    return ActionOutcome.Fail("ACTION_TARGET_NOT_FOUND",
                        $"""OBS has no scene called "{a.Scene}".""");
                }
                break;

            // The ?. covers a null document when OBS returns no responseData.
            case "toggleStream":
                (await _obs.RequestAsync("ToggleStream", null, ct)
                    .ConfigureAwait(false))?.Dispose();
                break;

            case "toggleRecord":
                (await _obs.RequestAsync("ToggleRecord", null, ct)
                    .ConfigureAwait(false))?.Dispose();
                break;
        }
        // Any Command ends here as success once no exception was thrown, including one that
        // matches no case.
        return ActionOutcome.Success;
    }
}
