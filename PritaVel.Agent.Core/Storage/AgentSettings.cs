using System.Text.Json;

namespace PritaVel.Agent.Core.Storage;

/// <summary>
/// agent-settings.json. The properties stand in the order CoreJson's AgentSettingsPropInit lists
/// them; keys this version doesn't know are kept in <see cref="Extra"/>.
/// </summary>
public sealed class AgentSettings
{
    /// <summary>Empty until the first run gives it a new id.</summary>
    public string AgentId { get; set; } = "";
    /// <summary>The PC port that the adb reverse forward leads to.</summary>
    public int UsbPort { get; set; } = 47120;
    public int WifiPort { get; set; } = 47121;
    public bool WifiEnabled { get; set; }
    public bool BluetoothEnabled { get; set; }
    public bool StartWithWindows { get; set; }
    public bool TelemetryOptIn { get; set; }
    public string? AdbPath { get; set; }
    /// <summary>Null: OBS's own config, else the obs-websocket default.</summary>
    public int? ObsPort { get; set; }
    public string? ObsPassword { get; set; }
    public List<string> AllowedUrlSchemes { get; set; } = ["http", "https"];
    public bool CheckForUpdates { get; set; } = true;
    public bool WelcomeShown { get; set; }
    public Dictionary<string, JsonElement>? Extra { get; set; }
}
