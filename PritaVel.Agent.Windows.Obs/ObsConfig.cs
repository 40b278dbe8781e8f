/*
 * Where to find OBS's remote-control server and whether OBS is running, for ObsClient. The
 * endpoint comes from the agent's settings first, then from obs-websocket's own config file, then
 * from the protocol's default port.
 */
using System.Diagnostics;
using System.Text.Json;
using PritaVel.Agent.Core.Storage;

namespace PritaVel.Agent.Windows.Obs;

/// <summary>What runs on this PC: OBS Studio's version (null when it isn't running; 0.0 when it can't be read) and whether Streamlabs Desktop is open.</summary>
public sealed record ObsRunning(Version? ObsStudio, bool Streamlabs);

public static class ObsConfig
{
    /// <summary>obs-websocket 5's default port.</summary>
    public const int DefaultPort = 4455;

    /// <summary>obs-websocket's config.json in OBS's settings folder.</summary>
    public static string DefaultConfigFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "obs-studio", "plugin_config", "obs-websocket", "config.json");

    /// <param name="configFile">obs-websocket's config file; null for OBS's own.</param>
    public static ObsEndpoint Resolve(AgentSettings settings, string? configFile)
    {
        int? port = null;
        string? password = null;
        bool? enabled = null;
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(configFile ?? DefaultConfigFile));
            var root = doc.RootElement;
            if (root.TryGetProperty("server_port", out var p)) port = p.GetInt32();
            if (root.TryGetProperty("auth_required", out var a) && a.GetBoolean() && root.TryGetProperty("server_password", out var pw))
                password = pw.GetString();
            if (root.TryGetProperty("server_enabled", out var e)) enabled = e.GetBoolean();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            // No readable config: OBS isn't installed, or not set up yet.
        }
        return new ObsEndpoint(settings.ObsPort ?? port ?? DefaultPort, settings.ObsPassword ?? password, enabled);
    }

    public static ObsRunning Running()
    {
        var names = Process.GetProcesses().Select(p => p.ProcessName).ToList();
        var obs = names.Any(n => n is "obs64" or "obs32" or "obs");
        return new ObsRunning(obs ? ObsVersion() : null,
            names.Any(n => n.StartsWith("Streamlabs", StringComparison.OrdinalIgnoreCase)));
    }

    private static Version ObsVersion()
    {
        foreach (var p in Process.GetProcesses().Where(p => p.ProcessName is "obs64" or "obs32" or "obs"))
        {
            try
            {
                var info = p.MainModule?.FileVersionInfo;
                if (info is { FileMajorPart: > 0 }) return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
            }
        }
        return new Version(0, 0);
    }
}
