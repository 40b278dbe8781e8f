namespace PritaVel.Agent.Core.Storage;

/// <summary>Where the agent keeps its files, all under one data folder.</summary>
public sealed class AgentPaths(string dataDir)
{
    public string DataDir { get; } = dataDir;
    public string SettingsFile => Path.Combine(DataDir, "agent-settings.json");
    public string ProfilesFile => Path.Combine(DataDir, "profiles.json");
    public string ProfilesBackupDir => Path.Combine(DataDir, "backups");
    public string DevicesFile => Path.Combine(DataDir, "devices.json");
    public string IconsDir => Path.Combine(DataDir, "icons");
    /// <summary>The keys that wrap the pairing keys in devices.json.</summary>
    public string KeysDir => Path.Combine(DataDir, "keys");
}
