/*
 * Serves one WebSocket connection from a phone. RunAsync registers the session, starts a heartbeat
 * watchdog and reads whole text messages one at a time, handing each to HandleFrameAsync, which
 * parses the envelope, checks for protocol version 1 and routes by type. Routing is gated in a
 * fixed order: ping and pong are always accepted, hello must come before pairing and auth, and
 * every other type needs IsAuthenticated, which only a successful auth sets. State from hello
 * (_hello and _challenge) is read by the pair and auth handlers, and _lastReceived links the read
 * loop to the watchdog. Cancelling _cts ends the loop, the watchdog and pending sends; actions and
 * the app and scene lists reply from background tasks through SendAsync's lock.
 */
using System.Buffers;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Apps;
using PritaVel.Agent.Core.Obs;
using PritaVel.Agent.Core.Pairing;
using PritaVel.Agent.Core.Profiles;
using PritaVel.Agent.Protocol;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Transport;

/// <summary>
/// One connected phone: the handshake, message routing and keepalive.
/// </summary>
/// <remarks>
/// Lifecycle: hello → (pair.request/confirm → auth) | auth → steady state.
/// </remarks>
public sealed class Session
{
    /// <summary>How long a session may stay silent before it's dropped.</summary>
    public static readonly TimeSpan HeartbeatTimeout = TimeSpan.FromSeconds(15);

    /// <summary>Key-repeat guard: at most this many executed actions per second, per session.</summary>
    public const int MaxActionsPerSecond = 20;

    /// <summary>
    /// Reported to the phone in hello.ack as three version fields; "0.0.0" when the assembly
    /// carries no version.
    /// </summary>
    private static readonly string s_agentVersion = typeof(Session).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    private readonly WebSocket _ws;
    private readonly SessionServices _svc;
    private readonly ILogger _log;
    /// <summary>
    /// One permit, so only one SendAsync writes to the socket at a time; the read loop and the
    /// background action and list tasks all send.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Timestamps of accepted actions within the last second; locked because RunActionAsync runs
    /// off the read loop.
    /// </summary>
    private readonly Queue<long> _recentActions = new();
    /// <summary>
    /// The session's own cancellation, cancelled by the watchdog, by CloseAsync and by RunAsync's
    /// finally; sends use it directly.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// TimeProvider timestamp of the last received frame; written by the read loop and read by the
    /// watchdog.
    /// </summary>
    private long _lastReceived;

    /// <summary>
    /// Set by OnHelloAsync; while null, DispatchAsync closes on anything but ping, pong and hello.
    /// </summary>
    private Hello? _hello;
    /// <summary>
    /// Null when the phone's client nonce was invalid, which makes OnAuthAsync reject every auth
    /// until a hello with a valid nonce arrives.
    /// </summary>
    private AuthChallenge? _challenge;

    public Session(WebSocket ws, string transport, SessionServices svc)
    {
        _ws = ws;
        _svc = svc;
        Transport = transport;
        _log = svc.Logs.CreateLogger<Session>();
    }

    /// <summary>Short random id for logs.</summary>
    public string Id { get; } = Guid.NewGuid().ToString("N")[..10];

    /// <summary>"lan" or "usb".</summary>
    public string Transport { get; }

    /// <summary>The connected phone's device id, once <c>hello</c> has arrived.</summary>
    public string? DeviceId => _hello?.DeviceId;

    /// <summary>
    /// Set only by a successful OnAuthAsync and never cleared within a session.
    /// </summary>
    public bool IsAuthenticated { get; private set; }

    // ─── lifecycle ─────────────────────────────────────────────────────────

    public async Task RunAsync(CancellationToken requestAborted)
    {
        // Cancelled when either the HTTP request aborts or the session cancels itself.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(requestAborted, _cts.Token);
        var ct = linked.Token;

        _svc.Manager.Add(this);
        // Seeded before the watchdog starts, so its first check measures from the moment the
        // session opened.
        _lastReceived = _svc.Time.GetTimestamp();
        var watchdog = WatchHeartbeatAsync(ct);

        _log.LogInformation("Session {Id} opened ({Transport})", Id, Transport);
        try
        {
            while (!ct.IsCancellationRequested && _ws.State == WebSocketState.Open)
            {
                var frame = await ReceiveFrameAsync(ct);
                // Null covers both a close from the phone and an oversized message that was
                // already answered with a close.
                if (frame is null) break; // closed
                // Refreshed for every frame of any type, so any traffic keeps the session alive,
                // not only ping.
                _lastReceived = _svc.Time.GetTimestamp();
                // Awaited, so messages are handled strictly in arrival order; only handlers that
                // start background tasks return early.
                await HandleFrameAsync(frame, ct);
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or WebSocketException)
        {
            // Normal teardown paths.
        }
        finally
        {
            // Cancelled first so the watchdog and any background action or list tasks stop before
            // the session is unregistered.
            await _cts.CancelAsync();
            _svc.Manager.Remove(this);
            _svc.Status.SessionEnded(Id);
            // The watchdog ends through cancellation here, so its OperationCanceledException is
            // expected and swallowed.
            try { await watchdog; } catch (OperationCanceledException) { }
            _log.LogInformation("Session {Id} closed", Id);
        }
    }

    /// <summary>Reads one complete text message. Null when the phone closed the socket.</summary>
    private async Task<byte[]?> ReceiveFrameAsync(CancellationToken ct)
    {
        // PritaVel messages are small JSON; anything past this cap means a misbehaving client.
        const int maxMessageBytes = 4 * 1024 * 1024;

        // A 16 KiB chunk buffer; longer messages are assembled across several ReceiveAsync calls
        // into the memory stream.
        var buffer = ArrayPool<byte>.Shared.Rent(16 * 1024);
        try
        {
            using var ms = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await _ws.ReceiveAsync(buffer, ct);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Completes the close handshake by answering with a normal close when the
                    // phone closed first.
                    if (_ws.State == WebSocketState.CloseReceived)
                        await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return null;
                }
                // Checked before writing, so the stream never exceeds 4 MiB; a message with 4 MiB
                // minus 10 bytes already buffered and another full 16 KiB chunk is refused and the
                // socket closed.
                if (ms.Length + result.Count > maxMessageBytes)
                {
                    await CloseWithErrorAsync("VALIDATION_FAILED", "Message too large.");
                    return null;
                }
                ms.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            // Only text messages are allowed. A binary message gets an empty frame,
            // which the caller rejects as malformed.
            return result.MessageType == WebSocketMessageType.Text ? ms.ToArray() : [];
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    private async Task WatchHeartbeatAsync(CancellationToken ct)
    {
        // Ticks every 5 s against a 15 s timeout, so a silent phone is dropped after somewhat more
        // than 15 and at most about 20 seconds of silence.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5), _svc.Time);
        while (await timer.WaitForNextTickAsync(ct))
        {
            if (_svc.Time.GetElapsedTime(_lastReceived) > HeartbeatTimeout)
            {
                _log.LogInformation("Session {Id}: no heartbeat for {Seconds} s, closing", Id, HeartbeatTimeout.TotalSeconds);
                // Abort makes the pending ReceiveAsync fail, ending the read loop; cancelling also
                // stops in-flight sends and background work.
                _ws.Abort();
                await _cts.CancelAsync();
                return;
            }
        }
    }

    // ─── message handling ──────────────────────────────────────────────────

    private async Task HandleFrameAsync(byte[] frame, CancellationToken ct)
    {
        Envelope env;
        try
        {
            // A zero-length text message also arrives empty and is rejected through this same
            // path.
            if (frame.Length == 0) throw new JsonException("binary frames are not supported");
            env = Codec.Parse(frame);
        }
        catch (JsonException ex)
        {
            // No reply id is possible because the envelope never parsed; the session stays open.
            await SendErrorAsync(null, "VALIDATION_FAILED", "Malformed message: " + ex.Message);
            return;
        }

        // Any version other than 1 gets an error listing the supported versions, then a
        // ProtocolError close.
        if (env.V != 1)
        {
            await SendVersionErrorAsync(env.Id);
            await CloseAsync(WebSocketCloseStatus.ProtocolError);
            return;
        }

        try
        {
            await DispatchAsync(env, ct);
        }
        catch (JsonException ex)
        {
            await SendErrorAsync(env.Id, "VALIDATION_FAILED", "Invalid " + env.Type + " payload: " + ex.Message);
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not WebSocketException)
        {
            _log.LogError(ex, "Session {Id}: {Type} failed", Id, env.Type);
            await SendErrorAsync(env.Id, "INTERNAL", "Something went wrong on the PC. Details are in the Agent log.");
        }
    }

    private async Task DispatchAsync(Envelope env, CancellationToken ct)
    {
        // ── Keepalive: never requires a completed handshake ──
        switch (env.Type)
        {
            // Handled before the handshake checks, so an unauthenticated phone can still keep the
            // connection alive.
            case "ping":
                await SendAsync(Codec.Make("pong", new Empty(), ProtocolJson.Default.Empty, env.Id));
                return;
            case "pong":
                return; // nothing to do; arrival of any message refreshes the watchdog
        }

        // ── Handshake ──
        if (env.Type == "hello")
        {
            // Hello may be sent again; each one replaces the challenge with a fresh server nonce.
            await OnHelloAsync(env);
            return;
        }
        if (_hello is null)
        {
            // Closes rather than just replying, so the phone must reconnect and start over.
            await CloseWithErrorAsync("UNAUTHENTICATED", "Send hello first.", env.Id);
            return;
        }

        switch (env.Type)
        {
            // Pairing and auth need only a hello, not authentication.
            case "pair.request":
                await OnPairRequestAsync(env);
                return;
            case "pair.confirm":
                await OnPairConfirmAsync(env);
                return;
            case "auth":
                await OnAuthAsync(env);
                return;
        }

        // ── Authenticated-only messages ──
        if (!IsAuthenticated)
        {
            // Closes the connection; every message type below needs a successful auth.
            await CloseWithErrorAsync("UNAUTHENTICATED", "Not paired.", env.Id);
            return;
        }

        switch (env.Type)
        {
            case "profiles.get":
                await SendProfilesAsync(env.Id);
                break;

            case "profile.upsert":
            {
                var up = Codec.Read(env, ProtocolJson.Default.ProfileUpsert);
                // Each store call runs through SessionManager.AsOrigin with this session and
                // passes the phone's BaseRevision on; its StoreResult becomes the reply.
                await ReplyToStoreAsync(env.Id, SessionManager.AsOrigin(this, () => _svc.Profiles.Upsert(up.Profile, up.BaseRevision)));
                break;
            }

            case "profile.delete":
            {
                var del = Codec.Read(env, ProtocolJson.Default.ProfileDelete);
                await ReplyToStoreAsync(env.Id, SessionManager.AsOrigin(this, () => _svc.Profiles.Delete(del.ProfileId, del.BaseRevision)));
                break;
            }

            case "profile.activate":
            {
                var act = Codec.Read(env, ProtocolJson.Default.ProfileActivate);
                await ReplyToStoreAsync(env.Id, SessionManager.AsOrigin(this, () => _svc.Profiles.Activate(act.ProfileId)));
                break;
            }

            case "action.execute":
            {
                var exec = Codec.Read(env, ProtocolJson.Default.ActionExecute);
                // Off the read loop, so a slow action does not stall heartbeats.
                _ = RunActionAsync(env.Id, exec, ct);
                break;
            }

            case "apps.list":
            {
                var req = Codec.Read(env, ProtocolJson.Default.AppsList);
                // A missing Refresh counts as false.
                _ = ListAppsAsync(env.Id, req.Refresh ?? false, ct);
                break;
            }

            case "obs.scenes":
                _ = ListObsScenesAsync(env.Id, ct);
                break;

            case "icon.get":
                await OnIconGetAsync(env);
                break;

            case "icon.put":
                await OnIconPutAsync(env);
                break;

            case "device.unpair":
            {
                var du = Codec.Read(env, ProtocolJson.Default.DeviceUnpair);
                // Compared with the device id from hello; on success no reply is sent.
                if (du.DeviceId != DeviceId)
                {
                    await SendErrorAsync(env.Id, "VALIDATION_FAILED", "A phone can only unpair itself.");
                    break;
                }
                _svc.Devices.Remove(du.DeviceId);
                break;
            }

            default:
                await SendErrorAsync(env.Id, "NOT_FOUND", $"Unknown message type '{env.Type}'.");
                break;
        }
    }

    private async Task OnHelloAsync(Envelope env)
    {
        var hello = Codec.Read(env, ProtocolJson.Default.Hello);

        // Protocol lists the versions the phone speaks and must include 1.
        if (!hello.Protocol.Contains(1))
        {
            await SendVersionErrorAsync(env.Id);
            await CloseAsync(WebSocketCloseStatus.ProtocolError);
            return;
        }
        // Length 8 to 64 inclusive: 7 characters closes the session, 64 is accepted.
        if (hello.DeviceId.Length is < 8 or > 64)
        {
            await CloseWithErrorAsync("VALIDATION_FAILED", "Invalid deviceId.", env.Id);
            return;
        }
        // A repeated hello is allowed only with the same device id.
        if (_hello is not null && _hello.DeviceId != hello.DeviceId)
        {
            await CloseWithErrorAsync("VALIDATION_FAILED", "deviceId cannot change during a session.", env.Id);
            return;
        }

        _hello = hello;
        var agentId = _svc.Settings.Current.AgentId;
        _challenge = AuthProof.IsValidNonce(hello.ClientNonce)
            ? new AuthChallenge(agentId, hello.DeviceId, hello.ClientNonce, AuthProof.NewNonce())
            : null;

        // The Agent's proof is only computed for a phone that is already paired and sent a valid
        // nonce.
        var known = _svc.Devices.IsPaired(hello.DeviceId);
        // Only a known phone with a valid challenge gets the Agent's proof.
        string? agentProof = known && _challenge is not null ? _svc.Devices.AgentProof(_challenge) : null;
        var ack = new HelloAck(s_agentVersion, agentId, Environment.MachineName, 1,
            known, _challenge?.ServerNonce, agentProof);
        await SendAsync(Codec.Make("hello.ack", ack, ProtocolJson.Default.HelloAck, env.Id));
    }

    private async Task OnPairRequestAsync(Envelope env)
    {
        var req = Codec.Read(env, ProtocolJson.Default.PairRequest);
        if (req.DeviceId != DeviceId)
        {
            await SendErrorAsync(env.Id, "VALIDATION_FAILED", "deviceId does not match hello.");
            return;
        }

        // Falls back to the hello's device model when no name is given; a 130-character name keeps
        // its first 100 characters.
        var name = string.IsNullOrWhiteSpace(req.DeviceName) ? _hello!.DeviceModel : req.DeviceName.Trim();
        if (name.Length > 100) name = name[..100];

        // Only a failed Begin is answered now, with pair.result carrying the error.
        var attempt = _svc.Pairing.Begin(req.DeviceId, name);
        if (!attempt.Ok)
            await SendAsync(Codec.Make("pair.result", new PairResult(false, null, null, attempt.Error), ProtocolJson.Default.PairResult, env.Id));
        // On success the phone waits for pair.confirm; nothing is sent now.
    }

    private async Task OnPairConfirmAsync(Envelope env)
    {
        var confirm = Codec.Read(env, ProtocolJson.Default.PairConfirm);
        // DeviceId is non-null here because dispatch required hello; the reply carries the token
        // on success, but the phone must still send auth to become authenticated.
        var attempt = _svc.Pairing.Confirm(DeviceId!, confirm.Code);
        await SendAsync(Codec.Make("pair.result",
            new PairResult(attempt.Ok, attempt.Token, null, attempt.Error),
            ProtocolJson.Default.PairResult, env.Id));
    }

    private async Task OnAuthAsync(Envelope env)
    {
        var req = Codec.Read(env, ProtocolJson.Default.AuthRequest);

        // An id mismatch, a missing challenge or a failed proof all give the same failure
        // auth.result.
        if (req.DeviceId != DeviceId || _challenge is null || !_svc.Devices.VerifyProof(_challenge, req.Proof))
        {
            var error = new ErrorInfo("UNAUTHENTICATED", "This phone is not paired with this PC.");
            await SendAsync(Codec.Make("auth.result", new AuthResult(false, error),
                ProtocolJson.Default.AuthResult, env.Id));
            // Keep the connection open.
            return;
        }

        IsAuthenticated = true;
        // The display name comes from the paired-device list, falling back to the hello's device
        // model.
        var paired = _svc.Devices.List().FirstOrDefault(d => d.DeviceId == req.DeviceId);
        var deviceName = paired?.Name ?? _hello!.DeviceModel;

        // Reported to the status service with this session's id and transport.
        _svc.Status.SessionAuthenticated(new ActiveSession(Id, req.DeviceId, deviceName, Transport));

        await SendAsync(Codec.Make("auth.result", new AuthResult(true, null), ProtocolJson.Default.AuthResult, env.Id));
    }

    private Task SendProfilesAsync(string? replyTo)
    {
        var doc = _svc.Profiles.Snapshot();
        // The reply is the whole profile document with its revision, not just the changed profile.
        var data = new ProfilesData(doc.Profiles, doc.ActiveProfileId, doc.DefaultProfileId, doc.Revision);
        return SendAsync(Codec.Make("profiles.data", data, ProtocolJson.Default.ProfilesData, replyTo));
    }

    /// <summary>
    /// A successful store change is answered with a fresh full profiles snapshot; a failure with
    /// the store's error code and message.
    /// </summary>
    private Task ReplyToStoreAsync(string? replyTo, StoreResult r) => r.Ok
        ? SendProfilesAsync(replyTo)
        : SendErrorAsync(replyTo, r.Error!.Code, r.Error.Message);

    private async Task RunActionAsync(string? replyTo, ActionExecute exec, CancellationToken ct)
    {
        try
        {
            // Rejected presses get a RATE_LIMITED result with 0 ms and are not recorded.
            if (!TryTakeActionSlot())
            {
                await SendActionResultAsync(replyTo, 0, ActionOutcome.Fail("RATE_LIMITED", "Slow down: too many presses per second."));
                return;
            }

            // The reported milliseconds cover only ExecuteAsync, not the rate check or the send.
            var sw = Stopwatch.StartNew();
            var outcome = await _svc.Actions.ExecuteAsync(exec.Action, ct);
            await SendActionResultAsync(replyTo, sw.ElapsedMilliseconds, outcome);
        }
        catch (Exception ex) when (ex is OperationCanceledException or WebSocketException)
        {
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Session {Id}: action {Type} failed", Id, exec.Action.Type);
            // The send may itself throw; that is swallowed because nothing awaits this task.
            try { await SendActionResultAsync(replyTo, 0, ActionOutcome.Fail("INTERNAL", "The action failed on the PC. Details are in the Agent log.")); }
            catch (Exception) { }
        }
    }

    private Task SendActionResultAsync(string? replyTo, long ms, ActionOutcome o) =>
        SendAsync(Codec.Make("action.result", new ActionResultPayload(o.Ok, ms, o.Error), ProtocolJson.Default.ActionResultPayload, replyTo));

    /// <summary>
    /// A sliding one-second window per session. With 20 presses between 0.0 and 0.5 s, a press at
    /// 0.9 s is refused, and presses are accepted again once the earliest entry is more than one
    /// second old.
    /// </summary>
    private bool TryTakeActionSlot()
    {
        var now = _svc.Time.GetTimestamp();
        lock (_recentActions)
        {
            // Drops timestamps older than one second before counting what remains.
            while (_recentActions.Count > 0 && _svc.Time.GetElapsedTime(_recentActions.Peek(), now) > TimeSpan.FromSeconds(1))
                _recentActions.Dequeue();
            if (_recentActions.Count >= MaxActionsPerSecond) return false;
            _recentActions.Enqueue(now);
            return true;
        }
    }

    private async Task ListAppsAsync(string? replyTo, bool refresh, CancellationToken ct)
    {
        try
        {
            var apps = await _svc.Apps.GetAppsAsync(refresh, ct);
            await SendAsync(Codec.Make("apps.data", new AppsData(apps), ProtocolJson.Default.AppsData, replyTo));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.LogError(ex, "Listing apps failed");
            await SendErrorAsync(replyTo, "INTERNAL", "Could not read the list of installed apps.");
        }
    }

    private async Task ListObsScenesAsync(string? replyTo, CancellationToken ct)
    {
        try
        {
            var list = await _svc.Obs.GetScenesAsync(ct);
            await SendAsync(Codec.Make("obs.scenes.data",
                new ObsScenesData(list.Scenes, list.Current), ProtocolJson.Default.ObsScenesData, replyTo));
        }
        catch (ActionFailedException ex) { await SendErrorAsync(replyTo, ex.Code, ex.Message); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.LogError(ex, "Listing OBS scenes failed");
            await SendErrorAsync(replyTo, "INTERNAL", "Could not read OBS's scenes.");
        }
    }

    private async Task OnIconGetAsync(Envelope env)
    {
        var req = Codec.Read(env, ProtocolJson.Default.IconGet);
        // More than 50 hashes are refused outright.
        if (req.Hashes.Count > 50)
        {
            await SendErrorAsync(env.Id, "VALIDATION_FAILED", "Ask for at most 50 icons at a time.");
            return;
        }
        // Duplicates are removed by ordinal comparison and unknown hashes are silently left out,
        // so the reply can hold fewer icons than requested.
        var icons = req.Hashes
            .Distinct(StringComparer.Ordinal)
            .Select(h => (Hash: h, Bytes: _svc.Icons.TryGet(h)))
            .Where(x => x.Bytes is not null)
            .Select(x => new IconBlob(x.Hash, Convert.ToBase64String(x.Bytes!)))
            .ToList();
        await SendAsync(Codec.Make("icon.data", new IconData(icons), ProtocolJson.Default.IconData, env.Id));
    }

    private async Task OnIconPutAsync(Envelope env)
    {
        var req = Codec.Read(env, ProtocolJson.Default.IconPut);
        IconPutResult result;
        try
        {
            // Invalid base64 raises FormatException; that and any ArgumentException from PutUpload
            // become a failed result instead of an error message.
            var hash = _svc.Icons.PutUpload(Convert.FromBase64String(req.PngBase64));
            result = new IconPutResult(true, hash, null);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            result = new IconPutResult(false, null, new ErrorInfo("VALIDATION_FAILED", ex.Message));
        }
        await SendAsync(Codec.Make("icon.put.result", result, ProtocolJson.Default.IconPutResult, env.Id));
    }

    // ─── sending ───────────────────────────────────────────────────────────

    /// <summary>Thread-safe send. A failed send means the socket is gone; the loop will notice.</summary>
    public async Task SendAsync(Envelope env)
    {
        // Serialized before taking the lock so the lock is held only for the socket write.
        var bytes = Codec.Serialize(env);
        await _sendLock.WaitAsync();
        try
        {
            // A socket that is no longer open makes the message drop silently; the send is
            // cancelled with the session.
            if (_ws.State == WebSocketState.Open)
                await _ws.SendAsync(bytes, WebSocketMessageType.Text, endOfMessage: true, _cts.Token);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
            // The read loop will see the failure and tear the session down.
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private Task SendErrorAsync(string? replyTo, string code, string message) =>
        SendAsync(Codec.Make("error", new ErrorPayload(code, message), ProtocolJson.Default.ErrorPayload, replyTo));

    private Task SendVersionErrorAsync(string? replyTo)
    {
        // Tell the phone which versions we do speak, in the error's details.
        using var doc = JsonDocument.Parse("{\"supported\":[" + string.Join(',', ProtocolInfo.Supported) + "]}");
        return SendAsync(Codec.Make("error",
            new ErrorPayload("PROTOCOL_VERSION", "This PritaVel version is not compatible. Update the phone app and the PC helper.", doc.RootElement.Clone()),
            ProtocolJson.Default.ErrorPayload, replyTo));
    }

    /// <summary>Send an error and close the connection (the phone will reconnect and handshake again).</summary>
    public async Task CloseWithErrorAsync(string code, string message, string? replyTo = null)
    {
        await SendErrorAsync(replyTo, code, message);
        // PolicyViolation close, after the error has been sent.
        await CloseAsync(WebSocketCloseStatus.PolicyViolation);
    }

    private async Task CloseAsync(WebSocketCloseStatus status)
    {
        try
        {
            // Only an open socket gets a close frame; the 2-second timeout keeps an unresponsive
            // phone from holding this up.
            if (_ws.State == WebSocketState.Open)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await _ws.CloseOutputAsync(status, null, timeout.Token);
            }
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException) { }
        // Cancelled whether or not the close frame went out, which ends the read loop and the
        // session.
        await _cts.CancelAsync();
    }
}
