namespace PritaVel.Agent.Adb;

/// <summary>Finds the adb executable.</summary>
public static class AdbLocator
{
    /// <summary>The configured path if it exists, else adb on PATH or in the usual SDK platform-tools folders; null when none.</summary>
    public static string? Find(string? configuredPath)
    {
        if (!string.IsNullOrEmpty(configuredPath) && File.Exists(configuredPath)) return configuredPath;

        var exe = OperatingSystem.IsWindows() ? "adb.exe" : "adb";
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Concat(new[]
            {
                Environment.GetEnvironmentVariable("ANDROID_HOME"),
                Environment.GetEnvironmentVariable("ANDROID_SDK_ROOT"),
                Path.Combine(localAppData, "Android", "Sdk"),
                Path.Combine(home, "Android", "Sdk"),
            }.OfType<string>().Select(sdk => Path.Combine(sdk, "platform-tools")));
        return folders.Select(folder => Path.Combine(folder, exe)).FirstOrDefault(File.Exists);
    }
}
