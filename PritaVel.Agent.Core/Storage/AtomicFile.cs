using System.Text;

namespace PritaVel.Agent.Core.Storage;

/// <summary>
/// Whole-file writes that never leave a half-written file: the bytes go to a temporary file
/// beside the target, which then replaces it.
/// </summary>
public static class AtomicFile
{
    public static void WriteAllText(string path, string text) => WriteAllBytes(path, Encoding.UTF8.GetBytes(text));

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temp = $"{path}.{Path.GetRandomFileName()}.tmp";
        File.WriteAllBytes(temp, bytes);
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>
    /// Moves an unusable file aside as "name.tag-stamp" so that nothing overwrites it; returns
    /// where it went, or null when it could not be moved.
    /// </summary>
    public static string? Preserve(string path, string tag)
    {
        var kept = $"{path}.{tag}-{DateTime.UtcNow:yyyyMMddHHmmss}";
        try
        {
            File.Move(path, kept, overwrite: true);
            return kept;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
