/*
 * Runs code pairing: Begin draws or reuses a six-digit code for one device and announces it.
 * Confirm checks the code in fixed time and, on a match, has DeviceRegistry.Register create the
 * token. Wrong codes count toward a lockout after three in a row and toward a rolling one-hour cap
 * that disables pairing until Reopen. All state sits behind one lock, while events and the
 * registry call run after the lock is released.
 */
using System.Security.Cryptography;

namespace PritaVel.Agent.Core.Pairing;

/// <summary>A code the Agent wants the user to see.</summary>
public sealed record PairingCodeIssued(string DeviceId, string DeviceName, string Code, DateTimeOffset ExpiresAt);

/// <param name="Token">Set only on success: the one time the token ever leaves the Agent.</param>
public sealed record PairingAttempt(bool Ok, string? Token = null, ErrorInfo? Error = null);

/// <summary>
/// Six-digit code pairing. While a pairing is pending, a fresh code is drawn at most every 10 seconds.
/// Three wrong codes lock pairing out for 60 seconds; ten wrong codes in an hour turn it off until it is
/// explicitly reopened.
/// </summary>
public sealed class PairingService(DeviceRegistry devices, TimeProvider time)
{
    public const int WrongAttemptsBeforeLockout = 3;
    public const int MaxWrongAttemptsPerHour = 10;
    /// <summary>
    /// Each newly drawn code is valid for 2 minutes from the moment it is drawn.
    /// </summary>
    public static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan LockoutDuration = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Example: Begin at t=0 draws a code, Begin at t=4 announces the same code again, and Begin at
    /// t=12 draws a new one with a new 2-minute expiry.
    /// </summary>
    public static readonly TimeSpan RepeatInterval = TimeSpan.FromSeconds(10);

    public event Action<PairingCodeIssued>? CodeIssued;
    public event Action? CodeDismissed;

    public bool IsDisabled { get; private set; }

    public PairingCodeIssued? CurrentCode
    {
        get
        {
            using (_gate.EnterScope())
            {
                Pending? p = _pending;
                // An expired pending code reads as null here but is left in place until Begin or
                // Confirm replaces or clears it.
                return p is not null && p.ExpiresAt > time.GetUtcNow() ? p.ToIssued() : null;
            }
        }
    }

    /// <summary>Starts (or refreshes) pairing and announces the code.</summary>
    public PairingAttempt Begin(string deviceId, string deviceName)
    {
        PairingCodeIssued issued;
        using (_gate.EnterScope())
        {
            PairingAttempt? blocked = Blocked();
            if (blocked is not null)
            {
                return blocked;
            }

            DateTimeOffset now = time.GetUtcNow();
            // An expired pending code is treated as if none were pending.
            Pending? pending = _pending is { } p && p.ExpiresAt > now ? p : null;

            // Another phone mid-pair would be overwritten; make it abort instead of letting a user confirm the wrong device.
            if (pending is not null && pending.DeviceId != deviceId)
            {
                // Example: while phone A's code is live, a Begin from phone B fails until A's code
                // expires.
                return Fail(ErrorCodes.PairingLocked, "Another phone is pairing with this PC. Try again in 2 minutes.");
            }

            // The repeat rate limit never blocks a fresh pairing (none pending).
            if (pending is null || now - _lastIssued >= RepeatInterval)
            {
                // The value runs from 0 to 999999 and is zero-padded, so 42 becomes "000042".
                string code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6", System.Globalization.CultureInfo.InvariantCulture);
                pending = new Pending(deviceId, CleanName(deviceName), code, now + CodeLifetime);
                _pending = pending;
                _lastIssued = now;
            }

            // Within the repeat interval the existing code is announced again unchanged.
            issued = pending.ToIssued();
        }

        CodeIssued?.Invoke(issued);
        return new PairingAttempt(true);
    }

    // A name is only ever shown back, but it lands in devices.json and the tray, so hold it to plain text:
    // control and format characters (RLO/ZWJ/bidi) get silently stripped and it is bounded at 40 characters.
    public const int MaxDeviceNameLength = 40;

    public static string CleanName(string name)
    {
        string clean = new((name ?? "").Where(static c => !char.IsControl(c)
            && System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.Format).ToArray());
        clean = clean.Trim();
        if (clean.Length > MaxDeviceNameLength)
        {
            // Never split a surrogate pair.
            clean = clean[..(char.IsHighSurrogate(clean[MaxDeviceNameLength - 1]) ? MaxDeviceNameLength - 1 : MaxDeviceNameLength)].TrimEnd();
        }
        return clean.Length > 0 ? clean : "Android phone";
    }

    /// <summary>Confirms a code; on success the device is registered and the token returned exactly once.</summary>
    public PairingAttempt Confirm(string deviceId, string code)
    {
        Pending pending;
        using (_gate.EnterScope())
        {
            PairingAttempt? blocked = Blocked();
            if (blocked is not null)
            {
                return blocked;
            }

            // A Confirm from the wrong device or with no pending code does not count as a wrong
            // attempt.
            if (_pending is null || _pending.DeviceId != deviceId)
            {
                return Fail(ErrorCodes.PairingFailed, "Start pairing again.");
            }

            if (_pending.ExpiresAt <= time.GetUtcNow())
            {
                _pending = null;
                return Fail(ErrorCodes.PairingFailed, "The code expired. Start pairing again.");
            }

            // A null code is compared as empty. Codes of different lengths never match.
            if (!CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(_pending.Code), System.Text.Encoding.ASCII.GetBytes(code ?? "")))
            {
                return RegisterFailure();
            }

            pending = _pending;
            _pending = null;
            // Success resets the consecutive count but leaves the one-hour history untouched.
            _consecutiveFailures = 0;
        }

        // Called outside the lock, so the registry's file write and events don't hold up pairing
        // state.
        string token = devices.Register(pending.DeviceId, pending.DeviceName);
        CodeDismissed?.Invoke();
        return new PairingAttempt(true, Token: token);
    }

    /// <summary>Re-enables pairing after a lockout or after it was turned off.</summary>
    public void Reopen()
    {
        // Clears every counter and the lockout. A pending code is left as it is.
        using (_gate.EnterScope())
        {
            IsDisabled = false;
            _recentFailures.Clear();
            _consecutiveFailures = 0;
            _lockedUntil = default;
        }
    }

    private PairingAttempt? Blocked()
    {
        // Disabled is checked before the timed lockout, so the message that asks for an explicit
        // reopen wins.
        if (IsDisabled)
        {
            return Fail(ErrorCodes.PairingLocked,
                "Pairing is turned off after too many wrong codes. Choose \"Show pairing code\" in the PritaVel tray menu on the PC.");
        }

        DateTimeOffset now = time.GetUtcNow();
        if (now < _lockedUntil)
        {
            // Seconds are rounded up, so 12.3 seconds left reads as "13 seconds".
            return Fail(ErrorCodes.PairingLocked, $"Too many wrong codes. Try again in {(int)Math.Ceiling((_lockedUntil - now).TotalSeconds)} seconds.");
        }
        return null;
    }

    private PairingAttempt RegisterFailure()
    {
        DateTimeOffset now = time.GetUtcNow();
        _recentFailures.Enqueue(now);
        // Failures more than an hour old drop out of the window, so the cap counts only the last
        // hour.
        while (_recentFailures.Count > 0 && now - _recentFailures.Peek() > TimeSpan.FromHours(1))
        {
            _recentFailures.Dequeue();
        }
        // Example: the tenth wrong code inside one hour disables pairing and discards the pending
        // code, even in the middle of a run of three.
        if (_recentFailures.Count >= MaxWrongAttemptsPerHour)
        {
            IsDisabled = true;
            _pending = null;
            // Never null here, because IsDisabled was just set.
            return Blocked()!;
        }

        // The third wrong code in a row starts a 60-second lockout and resets the count. The
        // pending code survives the lockout if it has not yet expired.
        if (++_consecutiveFailures >= WrongAttemptsBeforeLockout)
        {
            _consecutiveFailures = 0;
            _lockedUntil = now + LockoutDuration;
            return Blocked()!;
        }
        return Fail(ErrorCodes.PairingFailed, "That code is not right. Check the code on the PC.");
    }

    private static PairingAttempt Fail(string code, string message) => new(false, Error: new ErrorInfo(code, message));

    // One lock for the whole state machine.
    private Pending? _pending;
    /// <summary>
    /// Read only while a code is pending, so its default value never blocks a first code.
    /// </summary>
    private DateTimeOffset _lastIssued;
    private int _consecutiveFailures;
    /// <summary>
    /// The default value lies in the past, so no lockout applies until the first one is set.
    /// </summary>
    private DateTimeOffset _lockedUntil;
    private readonly Lock _gate = new();
    /// <summary>
    /// Failure times are kept oldest first, so pruning only needs to look at the head of the queue.
    /// </summary>
    private readonly Queue<DateTimeOffset> _recentFailures = new();

    /// <summary>
    /// The code waiting for confirmation, tied to one device and one expiry time.
    /// </summary>
    private sealed record Pending(string DeviceId, string DeviceName, string Code, DateTimeOffset ExpiresAt)
    {
        public PairingCodeIssued ToIssued() => new(DeviceId, DeviceName, Code, ExpiresAt);
    }
}
