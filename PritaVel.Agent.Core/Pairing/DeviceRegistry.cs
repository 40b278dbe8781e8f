/*
 * Keeps the list of paired phones in devices.json, with each pairing key wrapped by the secret
 * protector. Construction loads the file, unwraps every stored key into the in-memory Key, and
 * turns old hex token hashes into the wrapped format, saving only if something changed. Register
 * makes a token, stores its key and returns the token. Verify, VerifyProof and AgentProof look up
 * a device's unwrapped key and stamp LastSeen when a check succeeds. One lock covers the list and
 * every write, and events are raised after the lock is released.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PritaVel.Agent.Core.Storage;

namespace PritaVel.Agent.Core.Pairing;

/// <summary>
/// One persisted entry. Key lives only in memory and stays null when the stored key can't be
/// unwrapped.
/// </summary>
public sealed class PairedDevice
{
    public required string DeviceId { get; set; }
    public required string Name { get; set; }
    /// <summary>New format: base64 of the pairing KEY (SHA-256 of the token), wrapped by the secret protector.</summary>
    public string? ProtectedKey { get; set; }
    /// <summary>Old format, migrated on load. Hashed with nothing -- it was a plain SHA-256 of the token.</summary>
    public string? TokenHash { get; set; }
    public DateTimeOffset PairedAt { get; set; }
    public DateTimeOffset? LastSeen { get; set; }

    /// <summary>Resolved at load; the HMAC secret a challenge response is computed with.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    internal byte[]? Key { get; set; }
}

/// <summary>
/// Root object of devices.json.
/// </summary>
public sealed class DevicesFile
{
    public List<PairedDevice> Devices { get; set; } = [];
}

/// <summary>
/// Authorized phones. The 32-byte token never reaches disk in the clear: it is handed to the phone once and only
/// its SHA-256 is stored, wrapped by the secret protector.
/// </summary>
public sealed class DeviceRegistry
{
    public DeviceRegistry(AgentPaths paths, TimeProvider time, ILogger<DeviceRegistry> log,
        ISecretProtector protector)
    {
        _paths = paths;
        _time = time;
        _log = log;
        _protector = protector;
        // Load must run before UnlockKeys, because UnlockKeys fills in Key for the entries Load
        // returned.
        _file = Load();
        // The file is written only when an old entry was migrated or there is none yet, so a
        // normal start does no disk write.
        if (UnlockKeys() || !File.Exists(_paths.DevicesFile))
        {
            TrySave();
        }
    }

    public event Action<string>? DeviceRemoved;
    public event Action? DevicesChanged;

    public IReadOnlyList<PairedDevice> List()
    {
        using (_gate.EnterScope())
        {
            var copy = new List<PairedDevice>();
            // The copies carry no ProtectedKey, TokenHash or Key. Callers can't read key material
            // or change the stored entries.
            copy.AddRange(from d in _file.Devices select new PairedDevice { DeviceId = d.DeviceId, Name = d.Name, PairedAt = d.PairedAt, LastSeen = d.LastSeen });
            return copy.AsReadOnly();
        }
    }

    public bool IsPaired(string deviceId)
    {
        using (_gate.EnterScope())
        {
            // An entry whose key failed to unwrap at load stays in the file but counts as not
            // paired.
            return _file.Devices.Any(d => d.DeviceId == deviceId && d.Key is not null);
        }
    }

    /// <summary>Registers a paired phone and returns its token, the ONLY time the token leaves the Agent.</summary>
    public string Register(string deviceId, string name)
    {
        // 32 random bytes in base64url without padding give a 43-character token.
        string token = Base64Url(RandomNumberGenerator.GetBytes(32));
        byte[] key = AuthProof.KeyFromToken(token);
        string stored = Convert.ToBase64String(_protector.Protect(key));

        using (_gate.EnterScope())
        {
            // Pairing again with the same id replaces the old entry, so the old token stops
            // working.
            _file.Devices.RemoveAll(d => d.DeviceId == deviceId);
            // Key is set directly, so proofs for this device work at once without unprotecting the
            // stored value.
            _file.Devices.Add(new PairedDevice { DeviceId = deviceId, Name = name, ProtectedKey = stored, Key = key, PairedAt = _time.GetUtcNow(), LastSeen = _time.GetUtcNow() });
            Save();
        }

        _log.LogInformation("Paired device {Name}", name);
        DevicesChanged?.Invoke();
        return token;
    }

    /// <summary>Base64url (no padding).</summary>
    private static string Base64Url(byte[] b) =>
        Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public bool Verify(string deviceId, string token)
    {
        var (device, key) = Key(deviceId);
        // Key returns a placeholder key for an unknown device, so the comparison runs either way.
        // The device null check then decides the result.
        bool ok = CryptographicOperations.FixedTimeEquals(key, AuthProof.KeyFromToken(token)) && device is not null;
        if (ok)
        {
            Seen(device!);
        }
        return ok;
    }

    /// <summary>Does the challenge response match this device's key?</summary>
    public bool VerifyProof(AuthChallenge challenge, string proof)
    {
        var (device, key) = Key(challenge.DeviceId);
        // The expected phone proof is recomputed from the stored key and compared in fixed time.
        // Only a successful check updates LastSeen.
        bool ok = AuthProof.Matches(AuthProof.Compute(key, AuthProof.PhoneRole, challenge), proof) && device is not null;
        if (ok)
        {
            Seen(device!);
        }
        return ok;
    }

    /// <summary>The Agent's own proof for the challenge, or null for a device that is not paired.</summary>
    public string? AgentProof(AuthChallenge challenge)
    {
        var (device, key) = Key(challenge.DeviceId);
        // The agent role is used here, so this value can never equal the phone's proof for the
        // same challenge.
        return device is null ? null : AuthProof.Compute(key, AuthProof.AgentRole, challenge);
    }

    /// <summary>The device with a usable key, and that key; zeros when there is none.</summary>
    private (PairedDevice? Device, byte[] Key) Key(string deviceId)
    {
        using (_gate.EnterScope())
        {
            PairedDevice? device = _file.Devices.FirstOrDefault(x => x.DeviceId == deviceId && x.Key is not null);
            // The placeholder is the same length as a real key, so a fixed-time comparison against
            // it returns false instead of stopping early.
            return (device, device?.Key ?? new byte[SHA256.HashSizeInBytes]);
        }
    }

    /// <summary>
    /// Every successful verification rewrites the whole file to record LastSeen.
    /// </summary>
    private void Seen(PairedDevice d)
    {
        using (_gate.EnterScope())
        {
            d.LastSeen = _time.GetUtcNow();
            Save();
        }
    }

    public bool Remove(string deviceId)
    {
        bool removed;
        using (_gate.EnterScope())
        {
            // Events are held back until the lock is released, so handlers can call back into the
            // registry without deadlocking.
            removed = _file.Devices.RemoveAll(d => d.DeviceId == deviceId) > 0;
            if (removed)
            {
                Save();
            }
        }
        if (removed)
        {
            _log.LogInformation("Unpaired device {DeviceId}", deviceId);
            DeviceRemoved?.Invoke(deviceId);
            DevicesChanged?.Invoke();
        }
        return removed;
    }

    private DevicesFile Load()
    {
        try
        {
            // A missing file means no phones are paired yet. It is not an error.
            if (!File.Exists(_paths.DevicesFile))
            {
                return new DevicesFile();
            }
            DevicesFile file = JsonSerializer.Deserialize(File.ReadAllText(_paths.DevicesFile), CoreJson.Default.DevicesFile) ?? new DevicesFile();
            // A file containing "Devices": null would otherwise leave a null list.
            file.Devices ??= [];
            // A hand-edited devices.json must not surface a null entry or one without an id.
            file.Devices.RemoveAll(d => d is null || string.IsNullOrEmpty(d.DeviceId));
            return file;
        }
        catch (Exception ex)
        {
            // Never overwrite the only copy of the device list.
            string? kept = AtomicFile.Preserve(_paths.DevicesFile, "unreadable");
            // When the file can't be read the registry starts empty, so every phone must pair
            // again.
            _log.LogError(ex, "devices.json is unreadable (kept as {Copy}); phones will need to pair again",
                kept is null ? "nothing" : Path.GetFileName(kept));
            return new DevicesFile();
        }
    }

    /// <summary>
    /// Unwraps each stored key and migrates old token hashes to the protected key format.
    /// Returns whether any entry was migrated.
    /// </summary>
    private bool UnlockKeys()
    {
        bool migrated = false;
        foreach (PairedDevice device in _file.Devices)
        {
            try
            {
                // A wrapped key takes precedence, and an entry that has one is never migrated.
                string? wrapped = device.ProtectedKey;
                if (wrapped is not null)
                {
                    device.Key = _protector.Unprotect(Convert.FromBase64String(wrapped));
                    continue;
                }
                string? legacy = device.TokenHash;
                // A SHA-256 written in hex is 64 characters long. Any other value is skipped and
                // the entry keeps no Key.
                if (legacy is not { Length: 64 })
                {
                    continue;
                }
                // Non-hex text throws FormatException, which the catch below handles.
                byte[] key = Convert.FromHexString(legacy);
                device.ProtectedKey = Convert.ToBase64String(_protector.Protect(key));
                device.Key = key;
                // Clearing TokenHash means the next save writes only the new format for this
                // entry.
                device.TokenHash = null;
                migrated = true;
            }
            catch (Exception ex) when (ex is CryptographicException or FormatException)
            {
                // The entry stays in the list without a Key, so IsPaired reports false until the
                // phone pairs again.
                _log.LogWarning("The key for {Name} can't be read on this Windows account; it will need to pair again ({Message})",
                    device.Name, ex.Message);
            }
        }
        return migrated;
    }

    /// <summary>
    /// The entry's <see cref="PairedDevice.Key"/> is already set before the save, so the Agent keeps pairing
    /// this run -- the ciphertext only has to reach disk once for the migration to stick. A failed write just
    /// means the old format is back next run.
    /// </summary>
    private void TrySave()
    {
        // Only IO and access errors are swallowed. Any other exception thrown by Save propagates
        // out of the constructor.
        try
        {
            using (_gate.EnterScope())
            {
                Save();
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.LogWarning(ex, "Could not save devices.json");
        }
    }

    private void Save()
    {
        // Every caller already holds _gate, and the whole file is serialized each time.
        AtomicFile.WriteAllText(_paths.DevicesFile, JsonSerializer.Serialize(_file, CoreJson.Default.DevicesFile));
    }

    // One lock (_gate) guards _file and the file on disk: pairing and removal may run on different threads.
    private readonly AgentPaths _paths;
    private readonly TimeProvider _time;
    private readonly ILogger<DeviceRegistry> _log;
    private readonly ISecretProtector _protector;
    /// <summary>
    /// The reference never changes, but the Devices list inside it is mutated under _gate.
    /// </summary>
    private readonly DevicesFile _file;
    private readonly Lock _gate = new();
}
