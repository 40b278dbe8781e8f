/*
 * Action type strings that the validator switches on; each value is the camelCase wire name.
 */
namespace PritaVel.Agent.Core.Profiles;

/// <summary>Action kind strings used on the wire and as executor dispatch keys.</summary>
public static class ActionTypes
{
    public const string Launch = "launch";
    public const string FocusOrLaunch = "focusOrLaunch";
    public const string OpenUrl = "openUrl";
    public const string OpenPath = "openPath";
    public const string Hotkey = "hotkey";
    public const string TypeText = "typeText";
    public const string Media = "media";
    public const string Volume = "volume";
    public const string System = "system";
    /// <summary>
    /// Multi groups steps, and delay is accepted only as one of those steps.
    /// </summary>
    public const string Multi = "multi";
    public const string Delay = "delay";
    public const string Navigate = "navigate";
    public const string Obs = "obs";
}
