/*
 * Caches PNG icons on disk as files named by the lowercase hex SHA-256 of their bytes, so
 * identical images share one file. Uploads pass through PutUpload, which checks the byte size and
 * the pixel size read from the PNG header before handing the bytes to Put. Lookups go through
 * TryGet, which only accepts names of the form Put produces.
 */
using PritaVel.Agent.Core.Storage;

namespace PritaVel.Agent.Core.Apps;

/// <summary>
/// Hash-keyed PNG cache. Icons are always stored as PNG.
/// </summary>
public sealed partial class IconStore
{
    /// <summary>Upper bound on one uploaded icon.</summary>
    public const int MaxUploadBytes = 512 * 1024;

    /// <summary>Upper bound on an uploaded icon side in pixels.</summary>
    public const int MaxUploadSide = 256;

    private readonly AgentPaths _paths;

    /// <summary>Cache directory under <see cref="AgentPaths"/>.</summary>
    public IconStore(AgentPaths paths) => _paths = paths;

    [System.Text.RegularExpressions.GeneratedRegex("^[0-9a-f]{64}\\z")]
    private static partial System.Text.RegularExpressions.Regex HashPattern();

    /// <summary>The cached PNG, or null if the hash is malformed or unknown.</summary>
    public byte[]? TryGet(string hash)
    {
        // Rejecting anything but 64 lowercase hex characters keeps separators and other path text
        // out of PathFor.
        if (!HashPattern().IsMatch(hash)) return null;
        var path = PathFor(hash);
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    /// <summary>
    /// Stores <paramref name="png"/> under its content hash and returns the hash. Skips the write
    /// when the file is already cached (hash-keyed, so the bytes are identical).
    /// </summary>
    public string Put(byte[] png)
    {
        var hash = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(png));
        var path = PathFor(hash);
        if (!File.Exists(path)) AtomicFile.WriteAllBytes(path, png);
        return hash;
    }

    /// <summary>
    /// Validates an upload — must be a PNG of at most <see cref="MaxUploadSide"/>² and at
    /// most <see cref="MaxUploadBytes"/> — then caches it.
    /// </summary>
    /// <exception cref="ArgumentException">Not a PNG, or over a size cap.</exception>
    public string PutUpload(byte[] png)
    {
        // The byte cap is checked before any parsing; for example a 600 KB upload fails with the
        // message "larger than 512 KB".
        if (png.Length > MaxUploadBytes)
            throw new ArgumentException($"Image is larger than {MaxUploadBytes / 1024} KB.");
        if (!TryReadPngSize(png, out var width, out var height))
            throw new ArgumentException("Image is not a PNG.");
        // A header dimension above int.MaxValue wraps negative in the cast in TryReadPngSize and
        // is rejected here by the lower bound.
        if (width is < 1 or > MaxUploadSide || height is < 1 or > MaxUploadSide)
            throw new ArgumentException($"Image must be at most {MaxUploadSide}×{MaxUploadSide} pixels.");
        return Put(png);
    }

    /// <summary>Width/height from a PNG IHDR, or false when it isn't a PNG.</summary>
    public static bool TryReadPngSize(ReadOnlySpan<byte> png, out int width, out int height)
    {
        width = height = 0;
        ReadOnlySpan<byte> signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
        // The 24-byte minimum covers the signature, chunk length, chunk type, width and height, so
        // every slice below is in range.
        if (png.Length < 24 || !png[..8].SequenceEqual(signature) || !png[12..16].SequenceEqual("IHDR"u8))
            return false;
        width = (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(png[16..20]);
        height = (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(png[20..24]);
        return true;
    }

    private string PathFor(string hash) => Path.Combine(_paths.IconsDir, hash + ".png");
}
