/*
 * Checks an action definition and returns a list of human-readable error strings, empty when the
 * action passes. Validate switches on the action's type string and applies per-type field checks.
 * Multi-actions recurse into each step with a flag that permits delays and forbids further
 * nesting, and each step error is prefixed with its one-based position. URL schemes come from a
 * delegate read on every openUrl check, hotkey names are looked up in KeyMap, and typing time is
 * estimated as text length times per-character delay.
 */
using PritaVel.Agent.Core.Profiles;

namespace PritaVel.Agent.Core.Actions;

/// <summary>Validates <see cref="ActionDefinition"/> payloads (pure).</summary>
public sealed class ActionValidator
{
    /// <summary>
    /// Called on each openUrl validation rather than read once, so the scheme list in effect at
    /// call time is the one checked.
    /// </summary>
    private readonly Func<IReadOnlyCollection<string>> _allowedUrlSchemes;

    public ActionValidator(Func<IReadOnlyCollection<string>> allowedUrlSchemes)
        => _allowedUrlSchemes = allowedUrlSchemes;

    /// <summary>Convenience factory with a fixed scheme list (tests).</summary>
    public static ActionValidator WithSchemes(params string[] schemes)
        => new(() => schemes);

    /// <summary>
    /// Limits on steps per multi, summed delay plus typing time per multi, characters per typeText,
    /// and typing time for one typeText.
    /// </summary>
    public const int MaxMultiSteps = 20;
    public const int MaxTotalDelayMs = 30_000;
    public const int MaxTypeTextLength = 2000;
    public const int MaxTypingMs = 10_000;

    /// <summary>Schema validation + per-type semantic checks. Empty list = valid.</summary>
    public List<string> Validate(ActionDefinition a) => Validate(a, insideMulti: false);

    private List<string> Validate(ActionDefinition a, bool insideMulti)
    {
        var errors = new List<string>();

        switch (a.Type)
        {
            case ActionTypes.Launch or ActionTypes.FocusOrLaunch:
                ValidateTarget(a.Target, errors);
                if (a.WindowState is not null and not ("normal" or "minimized" or "maximized"))
                    errors.Add("unknown windowState");
                break;

            case ActionTypes.OpenUrl:
                if (!Uri.TryCreate(a.Url, UriKind.Absolute, out var uri))
                {
                    errors.Add("url is not a valid absolute URL");
                }
                else if (!_allowedUrlSchemes().Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase))
                {
                    errors.Add($"URL scheme '{uri.Scheme}' is not allowed");
                }
                break;

            case ActionTypes.OpenPath:
                if (!IsAbsolutePath(a.Path)) errors.Add("path must be absolute");
                break;

            case ActionTypes.Hotkey:
                if (a.Keys is not { Count: > 0 and <= 6 })
                    errors.Add("keys must have 1–6 entries");
                else
                {
                    // Every unknown name gets its own error; the repeat check ignores case, so
                    // "ctrl" and "CTRL" count as a repeat.
                    foreach (var k in a.Keys.Where(k => !KeyMap.TryGet(k, out _))) errors.Add($"unknown key '{k}'");
                    if (a.Keys.Distinct(StringComparer.OrdinalIgnoreCase).Count() != a.Keys.Count)
                        errors.Add("keys must not repeat");
                }
                break;

            case ActionTypes.TypeText:
                if (string.IsNullOrEmpty(a.Text))
                    errors.Add("text is required");
                else if (a.Text.Length > MaxTypeTextLength)
                    errors.Add($"text longer than {MaxTypeTextLength} characters");
                // The typing-time check only runs when charDelayMs is absent or within range; 2000
                // characters at 5 ms is 10000 ms and passes, while at 6 ms it is 12000 ms and
                // fails.
                if (a.CharDelayMs is { } delay and not (>= 0 and <= 500))
                    errors.Add("charDelayMs must be 0–500");
                else if (TypingMs(a) > MaxTypingMs)
                    errors.Add($"typing would take longer than {MaxTypingMs / 1000} s; shorten the text or the delay");
                break;

            case ActionTypes.Media:
                if (a.Command is not "playPause" and not "next" and not "previous" and not "stop")
                    errors.Add("unknown media command");
                break;

            case ActionTypes.Volume:
                if (a.Command is not ("up" or "down" or "mute" or "set"))
                    errors.Add("unknown volume command");
                // Level is only required for "set", but step is checked whenever it is given,
                // whatever the command.
                if (a.Command == "set" && a.Level is not (>= 0 and <= 100))
                    errors.Add("level must be 0–100");
                if (a.Step is not null and not (>= 1 and <= 50))
                    errors.Add("step must be 1–50");
                break;

            case ActionTypes.System:
                if (a.Command is not "lock" and not "sleep" and not "showDesktop" and not "screenshot")
                    errors.Add("unknown system command");
                break;

            case ActionTypes.Delay:
                if (!insideMulti) errors.Add("delay is only allowed inside a multi-action");
                // Accepts 10 to 10000 ms; a missing Ms fails here, and a delay outside a multi
                // also fails above.
                if (a.Ms is null or < 10 or > MaxTypingMs) errors.Add("delay must be 10–10000 ms");
                break;

            case ActionTypes.Multi:
                // Stops at the nesting error, so the steps of a nested multi are not checked.
                if (insideMulti) { errors.Add("multi-actions cannot be nested"); break; }
                if (a.Steps is not { Count: >= 1 and <= MaxMultiSteps })
                    errors.Add($"multi needs 1–{MaxMultiSteps} steps");
                else
                {
                    // Delay steps count their Ms (missing as 0) and typeText steps count their
                    // typing time; 1000 characters at 20 ms plus a 10000 ms delay totals 30000 and
                    // just passes. This sum runs before the steps themselves are validated.
                    if (a.Steps.Sum(s => s.Type == ActionTypes.Delay ? s.Ms ?? 0 : TypingMs(s)) > MaxTotalDelayMs)
                        errors.Add($"total delay (including typing time) must not exceed {MaxTotalDelayMs / 1000} s");
                    for (var i = 0; i < a.Steps.Count; i++)
                        errors.AddRange(Validate(a.Steps[i], insideMulti: true)
                            .Select(x => $"step {i + 1}: {x}"));
                }
                break;

            case ActionTypes.Navigate:
                if (a.To is not "page" and not "profile" and not "back")
                    errors.Add("navigate.to must be page, profile or back");
                if (a.To == "page" && string.IsNullOrEmpty(a.PageId)) errors.Add("pageId is required");
                if (a.To == "profile" && string.IsNullOrEmpty(a.ProfileId)) errors.Add("profileId is required");
                break;

            case ActionTypes.Obs:
                if (a.Command is not "switchScene" and not "toggleStream" and not "toggleRecord")
                    errors.Add("unknown obs command");
                if (a.Command == "switchScene" && string.IsNullOrWhiteSpace(a.Scene)) errors.Add("scene is required");
                // The 256-character cap on scene applies to every obs command, not only
                // switchScene.
                if (a.Scene is { Length: > 256 }) errors.Add("scene name longer than 256 characters");
                break;

            default:
                errors.Add($"unknown action type '{a.Type}'");
                break;
        }

        return errors;
    }

    /// <summary>
    /// Returns 0 for any action that is not typeText; the long cast keeps length times delay from
    /// overflowing int, and a negative delay counts as zero.
    /// </summary>
    private static long TypingMs(ActionDefinition a)
        => a.Type == ActionTypes.TypeText
            ? (long)(a.Text?.Length ?? 0) * Math.Max(0, a.CharDelayMs ?? 0)
            : 0;

    private static void ValidateTarget(AppTarget? t, List<string> e)
    {
        // Returns early on a missing target, so workingDir goes unchecked in that case.
        if (t is null) { e.Add("target is required"); return; }
        // win32 and lnk targets need an absolute path, uwp targets need an AUMID containing '!',
        // and any other kind is rejected.
        switch (t.Kind)
        {
            case "win32" or "lnk":
                if (!IsAbsolutePath(t.Path)) e.Add("target.path must be absolute");
                break;
            case "uwp":
                if (string.IsNullOrEmpty(t.Aumid) || !t.Aumid.Contains('!', StringComparison.Ordinal))
                    e.Add("target.aumid must look like Package_Family!AppId");
                break;
            default:
                e.Add($"unknown target kind '{t.Kind}'");
                break;
        }
        if (t.WorkingDir is not null && !IsAbsolutePath(t.WorkingDir))
            e.Add("target.workingDir must be absolute");
    }

    /// <summary>
    /// Accepts a drive letter, colon and slash or backslash, such as "C:\Tools" or "d:/x", or a
    /// path starting with two backslashes; "C:foo", "/usr" and blank strings are rejected.
    /// </summary>
    private static bool IsAbsolutePath(string? p)
        => !string.IsNullOrWhiteSpace(p)
           && p.Length >= 3
           && (char.IsAsciiLetter(p[0]) && p[1] == ':' && p[2] is '\\' or '/'
               || p.StartsWith(@"\\", StringComparison.Ordinal));
}
