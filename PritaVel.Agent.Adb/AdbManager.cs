/*
 * Keeps an adb server reachable on port 5037 and a USB reverse forward of the configured port set
 * up on one connected phone, as a hosted background service. ExecuteAsync starts the server if it
 * is down, then reads the track-devices stream, stores each device snapshot under _gate and
 * reconciles. A timer loop also reconciles every ten seconds, and Prefer reconciles after a serial
 * is chosen. Every reconciliation goes through ApplyAsync, which runs one at a time behind
 * _applyLock and reads the device list and preferred serial together as one snapshot. The outcome
 * is reported through AgentStatus.SetUsb.
 */
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Storage;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Adb;

/// <summary>
/// Owns the adb server for the agent's lifetime: keeps it running, keeps the reverse
/// forward alive, and reports USB state. Everything here is idempotent – it may be handed
/// an adb server that is already running and forwards that already exist.
/// </summary>
public sealed class AdbManager : BackgroundService
{
    // Knows whether the forward works. `track-devices` is edge-triggered and says
    // nothing about whether the adbd connection underneath it still carries traffic, so
    // this is what notices that quietly and sets up a forward that was already gone.
    // Cheap enough to run often.
    private static readonly TimeSpan VerifyInterval = TimeSpan.FromSeconds(10);

    private readonly SettingsStore _settings;
    private readonly AgentStatus _status;
    private readonly ILogger<AdbManager> _log;
    private readonly AdbClient _adb = new(5037);

    // What the UI asked for. A serial rather than an AdbDevice, because the device object
    // goes stale the moment the cable or permission changes and this has to outlive that.
    private string? _preferredSerial;

    /// <summary>
    /// Guards _devices, _preferredSerial and _offlineStrikes, and is held only for short reads and
    /// assignments, never across an await.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Always replaced with a new list and never edited in place, so a reference taken under the
    /// lock stays valid after the lock is released.
    /// </summary>
    private IReadOnlyList<AdbDevice> _devices = [];

    // Devices that stay offline get asked to reconnect after a few polls.
    // Counts consecutive polls, not wall time.
    private readonly Dictionary<string, int> _offlineStrikes = [];

    // Reconciliation makes one decision, then issues adb commands for it. Without this the
    // track-devices stream, a forward command already in flight and the verify loop all see
    // "not working" together and each set it up themselves, and they trade "open failed: closed"
    // between them. Forwarding is idempotent, but that is no reason to fight.
    private readonly SemaphoreSlim _applyLock = new(1, 1);

    public AdbManager(SettingsStore settings, AgentStatus status,
        ILogger<AdbManager> log)
    {
        _settings = settings;
        _status = status;
        _log = log;
    }

    /// <summary>Devices adb reported on the last poll, for display.</summary>
    public IReadOnlyList<AdbDevice> Devices
    {
        // Hands out the current snapshot reference, which callers may enumerate outside the lock
        // because the list is swapped rather than mutated.
        get { lock (_gate) return _devices; }
    }

    /// <summary>
    /// Ask for a particular device. Used when the helper app comes up, because it
    /// identifies itself over WebSocket rather than by cable, and until then every
    /// connected device looks equally plausible.
    /// </summary>
    public void Prefer(string? serial)
    {
        lock (_gate) _preferredSerial = serial;
        // Not awaited and not tied to the stopping token; if a reconciliation is already running,
        // this one waits on _applyLock and then sees the new serial.
        _ = ApplyAsync(CancellationToken.None);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Disposing the timer when ExecuteAsync returns makes WaitForNextTickAsync return false,
        // which ends the verify loop.
        using var verifier = new PeriodicTimer(VerifyInterval);
        _ = VerifyLoopAsync(verifier, stoppingToken);

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (!await EnsureServerAsync(stoppingToken))
                {
                    // Nothing useful to do without adb; check again rather than give up.
                    await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                    continue;
                }

                // Each item is the full device list at that moment, not a delta; the stream ending
                // means the server connection closed.
                await foreach (var devices in _adb.TrackDevicesAsync(stoppingToken))
                {
                    lock (_gate) _devices = devices;
                    // Awaited so that snapshots are reconciled in the order they arrive.
                    await ApplyAsync(stoppingToken);
                }
                // Server went away; loop and re-establish it.
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                _log.LogWarning("adb connection lost: {Message}", e.Message);
                // Clearing the list stops Devices from showing phones from a server that is gone.
                lock (_gate) _devices = [];
                _status.SetUsb(UsbState.Searching, null);
                await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
            }
        }
    }

    /// <summary>
    /// Independent of the track-devices stream on purpose: that one is edge-triggered
    /// and says nothing about whether the adbd connection underneath it still carries
    /// traffic. This is what notices a forward that quietly stopped working and sets it
    /// up again or says so.
    /// </summary>
    private async Task VerifyLoopAsync(PeriodicTimer timer, CancellationToken ct)
    {
        try
        {
            while (await timer.WaitForNextTickAsync(ct))
            {
                try
                {
                    await ApplyAsync(ct);
                }
                catch (Exception e) when (!ct.IsCancellationRequested)
                {
                    _log.LogWarning("adb check failed: {Message}", e.Message);
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private async Task<bool> EnsureServerAsync(CancellationToken ct)
    {
        if (await _adb.IsServerRunningAsync(ct)) return true;

        // A null result means no adb executable was found, either at the configured AdbPath or
        // elsewhere.
        var path = AdbLocator.Find(_settings.Current.AdbPath);
        if (path is null)
        {
            _status.SetUsb(UsbState.NoAdb, null, "adb.exe was not found.");
            return false;
        }

        // `adb start-server` daemonises itself, so it only has to be started, not kept.
        _log.LogInformation("Starting adb server from {Path}", path);
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo(path, "start-server")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = System.Diagnostics.Process.Start(psi)!;
            // Waiting is capped at 15 seconds; a timeout raises TimeoutException, which is handled
            // below, while cancellation is not caught and propagates.
            await process.WaitForExitAsync(ct).WaitAsync(TimeSpan.FromSeconds(15), ct);
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception
            or TimeoutException or InvalidOperationException)
        {
            _log.LogError(e, "Could not start adb");
            _status.SetUsb(UsbState.NoAdb, null, "adb could not start.");
            return false;
        }

        // Checks again instead of trusting the exit, because start-server finishing does not by
        // itself show that the server answers.
        return await _adb.IsServerRunningAsync(ct);
    }

    public override void Dispose()
    {
        _applyLock.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Brings the forward in line with what the devices look like now.
    /// Idempotent: safe to call as often as something changes.
    /// </summary>
    private async Task ApplyAsync(CancellationToken ct)
    {
        // If this wait is cancelled it throws before the try block, so Release is never called for
        // a slot that was not taken.
        await _applyLock.WaitAsync(ct);
        try { await ApplyCoreAsync(ct); }
        finally { _applyLock.Release(); }
    }

    private async Task ApplyCoreAsync(CancellationToken ct)
    {
        IReadOnlyList<AdbDevice> devices;
        string? preferred;
        // Both values are read under one lock so the device list and the preference belong to the
        // same moment.
        lock (_gate) { devices = _devices; preferred = _preferredSerial; }

        // Only the "device" state can carry a forward; unauthorized and offline devices are
        // handled below.
        var ready = devices.Where(d => d.State == "device").ToList();
        // The preferred serial wins only if it is ready; for example, with A offline and B and C
        // ready, preferring C picks C, while preferring A falls back to B.
        var target = ready.FirstOrDefault(d => d.Serial == preferred) ?? ready.FirstOrDefault();

        if (target is null)
        {
            var unauthorized = devices.FirstOrDefault(d => d.State == "unauthorized");
            var offline = devices.FirstOrDefault(d => d.State == "offline");
            // When no device is ready, an unauthorized device is reported before an offline one.
            if (unauthorized is not null)
                _status.SetUsb(UsbState.Unauthorized, unauthorized.DisplayModel,
                    "Approve USB debugging on your phone.");
            else if (offline is not null)
                await HandleOfflineAsync(offline, ct);
            else
                _status.SetUsb(UsbState.Searching, null);
            return;
        }

        // Any ready target resets every strike count, so offline counting starts from zero the
        // next time no device is ready.
        lock (_gate) _offlineStrikes.Clear();

        var port = _settings.Current.UsbPort;
        var spec = $"tcp:{port}";
        try
        {
            // The same port is used on the phone and on the PC, so a matching entry is the pair
            // ("tcp:N", "tcp:N").
            var existing = await _adb.ListReversesAsync(target.Serial, ct);
            if (!existing.Contains((spec, spec)))
            {
                // Issued only when that exact pair is missing, so repeated reconciliations do not
                // keep re-adding the forward.
                await _adb.ReverseAsync(target.Serial, port, port, ct);
                _log.LogInformation("Reverse forward tcp:{Port} set up on {Model}",
                    port, target.DisplayModel);
            }
            // Connected is reported whether the forward was just created or already present.
            _status.SetUsb(UsbState.Connected, target.DisplayModel);
        }
        catch (Exception e) when (e is AdbException or IOException
            or System.Net.Sockets.SocketException)
        {
            _log.LogWarning("Setting up the reverse forward on {Serial} failed: {Message}",
                target.Serial, e.Message);
            _status.SetUsb(UsbState.NoForward, target.DisplayModel,
                "Reconnecting…");
        }
    }

    private async Task HandleOfflineAsync(AdbDevice d, CancellationToken ct)
    {
        int strikes;
        // The count rises each time reconciliation finds no ready device and this device is the
        // first offline one, whether the tracking stream or the timer triggered it.
        lock (_gate) strikes = _offlineStrikes[d.Serial] =
            _offlineStrikes.GetValueOrDefault(d.Serial) + 1;

        _status.SetUsb(UsbState.NoForward, d.DisplayModel, "Reconnecting…");
        // For example, the first two strikes only report Reconnecting, while the third resets the
        // count to 0 and asks adb to reconnect.
        if (strikes < 3) return;

        lock (_gate) _offlineStrikes[d.Serial] = 0;
        _log.LogInformation("{Serial} stayed offline; asking adb to reconnect it", d.Serial);
        try
        {
            // The call receives no serial, so the request is not limited to this device by
            // anything in this class.
            await _adb.ReconnectOfflineAsync(ct);
        }
        catch (Exception e) when (e is AdbException or IOException
            or System.Net.Sockets.SocketException)
        {
            _log.LogWarning("adb reconnect failed: {Message}", e.Message);
        }
    }
}
