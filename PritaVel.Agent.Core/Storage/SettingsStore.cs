using System.Text.Json;

namespace PritaVel.Agent.Core.Storage;

/// <summary>
/// The agent's settings, read from agent-settings.json at start. A first run gets a new AgentId
/// and is saved at once, so the id stays the same across restarts.
/// </summary>
public sealed class SettingsStore
{
    private readonly AgentPaths _paths;

    public SettingsStore(AgentPaths paths)
    {
        _paths = paths;
        Current = File.Exists(paths.SettingsFile)
            ? JsonSerializer.Deserialize(File.ReadAllText(paths.SettingsFile), CoreJson.Default.AgentSettings) ?? new AgentSettings()
            : new AgentSettings();
        if (string.IsNullOrEmpty(Current.AgentId))
        {
            Current.AgentId = Guid.NewGuid().ToString("N");
            Save();
        }
    }

    public AgentSettings Current { get; }

    public void Save() =>
        AtomicFile.WriteAllText(_paths.SettingsFile, JsonSerializer.Serialize(Current, CoreJson.Default.AgentSettings));
}
