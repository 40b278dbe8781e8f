using System.Buffers;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Obs;
using PritaVel.Agent.Core.Storage;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Windows.Obs;

/// <summary>
/// A tiny client for OBS's remote-control server (obs-websocket 5, which OBS 28+ has built
/// in — the same mechanism companion apps use, but ours, so nothing to install).
///
/// One connection, kept open between presses and rebuilt on demand: connecting costs
/// noticeably more than the call itself.
/// </summary>
public sealed class ObsClient : IObsControl, IDisposable
{
    // obs-websocket's message kinds — the protocol's numbers, not our choice.
    private const int OpHello = 0;
    private const int OpIdentify = 1;
    private const int OpIdentified = 2;
    /// <summary>
    /// Requests and their responses are paired by requestId, not by arrival order, and
    /// SendRequestAsync matches on it.
    /// </summary>
    private const int OpRequest = 6;
    private const int OpRequestResponse = 7;

    // The close code OBS sends when the password is wrong.
    private const int CloseAuthenticationFailed = 4009;

    // obs-websocket's answer when the named thing doesn't exist — a scene renamed since the
    // deck was built. The code travels on the failure so the deck can say that rather than "offline".
    private const int StatusResourceNotFound = 600;

    /// <summary>
    /// Each connect and each request gets its own budget of this length, linked to the caller's
    /// token by Timeout, and a connect's budget covers dial, hello and identify together.
    /// </summary>
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Called on each dial and in Unreachable rather than read once, so a changed port or password
    /// applies at the next connect.
    /// </summary>
    private readonly Func<ObsEndpoint> _endpoint;
    /// <summary>
    /// Consulted only after a dial has failed, to say why OBS couldn't be reached.
    /// </summary>
    private readonly Func<ObsRunning> _running;
    private readonly ILogger _log;

    /// <summary>
    /// Null while no connection is held; RequestAsync sets it after a successful connect and Drop
    /// clears it.
    /// </summary>
    private ClientWebSocket? _ws;
    /// <summary>
    /// Source of requestIds; a reply is accepted only when its id matches the one just sent.
    /// </summary>
    private int _nextId;

    /// <summary>The endpoint comes from the settings store; the constructor below lets a
    /// caller bring it directly.</summary>
    public ObsClient(SettingsStore settings, ILogger<ObsClient> log)
        : this(() => ObsConfig.Resolve(settings.Current, null), ObsConfig.Running, log)
    {
    }

    // All requests share one socket, and a failing request drops it; one at a time, end to
    // end, so no request's retry shuts down the socket another is still using.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Takes the endpoint and the running-state lookups as functions, so each is read at the moment
    /// it is needed.
    /// </summary>
    internal ObsClient(Func<ObsEndpoint> endpoint, Func<ObsRunning> running, ILogger log)
    {
        _endpoint = endpoint;
        _running = running;
        _log = log;
    }

    public async Task<ObsSceneList> GetScenesAsync(CancellationToken ct)
    {
        using var doc = await RequestAsync("GetSceneList", null, ct);
        var d = doc!.RootElement;
        // Example: sceneIndex 0 "Outro", 1 "Game", 2 "Intro" come back as Intro, Game, Outro; a
        // scene without sceneIndex counts as 0 and sorts last.
        var scenes = d.GetProperty("scenes").EnumerateArray()
            .Select(s => (
                name: s.GetProperty("sceneName").GetString() ?? "",
                // obs-websocket numbers scenes from the bottom up; the list a person sees is the reverse.
                index: s.TryGetProperty("sceneIndex", out var i) ? i.GetInt32() : 0))
            .OrderByDescending(s => s.index)
            .Select(s => s.name)
            .ToList();
        // Null when OBS sends no program scene name.
        var live = d.TryGetProperty("currentProgramSceneName", out var p) ? p.GetString() : null;
        return new ObsSceneList(scenes, live);
    }

    /// <summary>
    /// Returns what OBS said; throws when OBS isn't there or refuses.
    /// The caller must dispose the returned document.
    /// </summary>
    public async Task<JsonDocument?> RequestAsync(
        string requestType, Action<Utf8JsonWriter>? requestData, CancellationToken ct)
    {
        // Cancellation while waiting throws before the try, so Release is only reached for a slot
        // that was taken.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var attempt = 0;
            while (true)
            {
                // Recorded before dialling: only a socket kept from an earlier request earns the
                // retry, because a fresh socket failing is not an idle break.
                var reused = _ws is not null;
                try
                {
                    _ws ??= await ConnectAsync(ct).ConfigureAwait(false);
                    return await SendRequestAsync(_ws, requestType, requestData, ct).ConfigureAwait(false);
                }
                // OBS's answer to "scene not found" is a real answer, not a dead connection:
                // retrying would only repeat it.
                catch (ActionFailedException e) when (e.Data.Contains("OpRequestResponse"))
                {
                    // Rethrown with the socket kept open: only SendRequestAsync sets this Data
                    // key, and only on a request OBS answered.
                    throw;
                }
                catch (Exception e) when (
                    e is WebSocketException or IOException
                       or ActionFailedException or OperationCanceledException)
                {
                    // Any other failure drops the socket first, so the retry below, or the next
                    // call, dials afresh.
                    Drop();
                    // A cancellation from the caller surfaces as itself; one from the timer alone
                    // does not, and becomes the timeout message below.
                    ct.ThrowIfCancellationRequested();
                    // One retry: a kept connection can break while idle, and redialling once
                    // survives that.
                    if (reused && attempt == 0 &&
                        e is WebSocketException or IOException)
                    {
                        // Example: the socket sat idle and OBS restarted, so the send throws
                        // WebSocketException with reused true and attempt 0; the loop dials once
                        // more, and a second failure falls through to Unreachable.
                        attempt = 1;
                        continue;
                    }
                    // Refusals raised in ConnectAsync, such as a missing or wrong password, keep
                    // their own message.
                    if (e is ActionFailedException) throw;
                    if (e is OperationCanceledException)
                        throw new ActionFailedException("ACTION_FAILED", "OBS didn't answer in time.");
                    // Only WebSocketException and IOException get here, including the closed-port
                    // IOException thrown before any dial.
                    throw Unreachable();
                }
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<ClientWebSocket> ConnectAsync(CancellationToken ct)
    {
        var ep = _endpoint();
        // A refused connection and a closed port are the same answer: nothing is there.
        var listening = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
        // Checking the local listener table fails fast with an IOException instead of waiting out
        // a dial; any local listener on that port passes.
        if (!listening.Any(l => l.Port == ep.Port))
        {
            throw new IOException($"Nothing is listening on port {ep.Port}.");
        }

        // Owned here until returned, and both catch blocks dispose it so a failed handshake leaves
        // nothing open.
        var ws = new ClientWebSocket();
        ws.Options.AddSubProtocol("obswebsocket.json");
        try
        {
            // One timeout covers the dial, the hello and the identify exchange.
            using var timeout = Timeout(ct);
            await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{ep.Port}"), timeout.Token).ConfigureAwait(false);

            using var hello = await ReceiveAsync(ws, OpHello, timeout.Token).ConfigureAwait(false);
            string? auth = null;
            var d = hello.RootElement.GetProperty("d");
            // OBS includes the authentication object only when its server requires a password;
            // without it, Identify goes out with no authentication field.
            if (d.TryGetProperty("authentication", out var challenge))
            {
                if (string.IsNullOrEmpty(ep.Password))
                {
                    throw new ActionFailedException("ACTION_FAILED",
                        """OBS asks for a password. Set "obsPassword" in PritaVel's agent-settings.json to the one in OBS (Tools → WebSocket Server Settings).""");
                }
                auth = AuthResponse(ep.Password, challenge.GetProperty("salt").GetString()!,
                    challenge.GetProperty("challenge").GetString()!);
            }

            await SendAsync(ws, OpIdentify, w =>
            {
                w.WriteNumber("rpcVersion", 1);
                if (auth is not null) w.WriteString("authentication", auth);
                // Events off: a deck takes its own actions and never listens — and with this at
                // zero the protocol stays request/response, which is all this client reads.
                w.WriteNumber("eventSubscriptions", 0);
            }, timeout.Token).ConfigureAwait(false);

            // Receiving Identified confirms the password; a wrong one arrives as a close frame
            // instead, which ReceiveAsync raises as ObsClosedException.
            using var identified = await ReceiveAsync(ws, OpIdentified, timeout.Token).ConfigureAwait(false);
            _log.LogInformation("Connected to OBS on port {Port}", ep.Port);
            return ws;
        }
        catch (ObsClosedException e) when (e.Status == CloseAuthenticationFailed)
        {
            // Only close code 4009 becomes the password message; any other close falls to the
            // catch below and reaches RequestAsync as an IOException.
            ws.Dispose();
            throw new ActionFailedException("ACTION_FAILED",
                """OBS refused PritaVel's password. Set "obsPassword" in PritaVel's agent-settings.json to the one in OBS (Tools → WebSocket Server Settings).""");
        }
        catch
        {
            ws.Dispose();
            throw;
        }
    }

    private async Task<JsonDocument?> SendRequestAsync(
        ClientWebSocket ws, string requestType, Action<Utf8JsonWriter>? requestData, CancellationToken ct)
    {
        // Interlocked keeps ids distinct per client even outside the gate.
        var id = Interlocked.Increment(ref _nextId).ToString(CultureInfo.InvariantCulture);
        using var timeout = Timeout(ct);
        await SendAsync(ws, OpRequest, w =>
        {
            w.WriteString("requestType", requestType);
            w.WriteString("requestId", id);
            // A null requestData means the request goes out with no requestData object at all.
            if (requestData is not null)
            {
                w.WriteStartObject("requestData");
                requestData(w);
                w.WriteEndObject();
            }
        }, timeout.Token).ConfigureAwait(false);

        while (true)
        {
            // Shares the send's timeout, so a reply that never comes ends in
            // OperationCanceledException when the budget runs out.
            using var reply = await ReceiveAsync(ws, OpRequestResponse, timeout.Token).ConfigureAwait(false);
            var d = reply.RootElement.GetProperty("d");
            // Replies with another id, such as a late answer to an earlier timed-out request, are
            // skipped.
            if (d.GetProperty("requestId").GetString() != id) continue;
            var status = d.GetProperty("requestStatus");
            if (!status.GetProperty("result").GetBoolean())
            {
                // A missing code reads as 0, giving "OBS said: error 0" when there is no comment
                // either; code 600 maps to ACTION_TARGET_NOT_FOUND and every other code to
                // ACTION_FAILED.
                var code = status.TryGetProperty("code", out var c) ? c.GetInt32() : 0;
                var comment = status.TryGetProperty("comment", out var co) ? co.GetString() : null;
                // The Data entry marks this failure as OBS's own answer: RequestAsync rethrows it
                // without dropping the socket, and ObsExecutor looks for it.
                throw new ActionFailedException(
                    code is StatusResourceNotFound
                        ? "ACTION_TARGET_NOT_FOUND"
                        : "ACTION_FAILED",
                    "OBS said: " + (comment ?? $"error {code}"))
                {
                    Data = { ["OpRequestResponse"] = code },
                };
            }
            // responseData is copied into a fresh document because reply is disposed on return.
            return d.TryGetProperty("responseData", out var data)
                ? JsonDocument.Parse(data.GetRawText())
                : null;
        }
    }

    /// <summary>
    /// Why obs-websocket couldn't be reached — the obstacles in order. OBS 28 is the first
    /// version that ships it built in.
    /// </summary>
    private ActionFailedException Unreachable()
    {
        // Checked in order: an OBS older than 28, then no OBS Studio found, then OBS present but
        // its socket not reachable.
        var running = _running();
        var installed = running.ObsStudio;
        string why;
        // Example: a version of 27.2.4 reads as "OBS 27.2.4"; a major version of 0 is not matched
        // and falls to the last branch.
        if (installed is { Major: > 0 and < 28 })
        {
            why = $"This PC has OBS {installed.ToString(3)}. OBS buttons need OBS 28 or newer, which has the remote control built in. Update OBS from obsproject.com.";
        }
        else if (installed is null)
        {
            // With OBS Studio not found, the message depends on whether the other streaming app is
            // open.
            why = running.Streamlabs
                ? "Streamlabs Desktop is open, but OBS buttons control OBS Studio. For Streamlabs, give each scene a hotkey in Streamlabs (Settings → Hotkeys) and use a Shortcut button."
                : "OBS Studio isn't open on the PC.";
        }
        else
        {
            // Enabled false gives the switched-off message, while true or null (unknown) gives the
            // port message.
            why = _endpoint().Enabled == false
                ? "OBS's remote control is off. In OBS: Tools → WebSocket Server Settings → tick Enable WebSocket server."
                : $"PritaVel can't reach OBS on port {_endpoint().Port}. In OBS: Tools → WebSocket Server Settings → tick Enable WebSocket server.";
        }
        // Same code as a missing scene but without the Data entry, so ObsExecutor doesn't report
        // it as a renamed scene.
        return new ActionFailedException("ACTION_TARGET_NOT_FOUND", why);
    }

    // obs-websocket's auth, computed per hello so "challenge"/"salt" are the server's:
    // base64 ( sha256 ( base64 ( sha256 (password + salt) ) + challenge ) )
    internal static string AuthResponse(string password, string salt, string challenge)
    {
        // First hash: password joined with the server's salt, hashed and base64-encoded.
        var secret = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password + salt)));
        // Second hash: that secret joined with the per-connection challenge, hashed and encoded
        // again.
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(secret + challenge)));
    }

    private static CancellationTokenSource Timeout(CancellationToken ct)
    {
        // Linked, so both the caller's token and the timer cancel it; callers dispose it with
        // using to stop the timer.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(s_timeout);
        return cts;
    }

    private static async Task SendAsync(
        ClientWebSocket ws, int op, Action<Utf8JsonWriter> writeD, CancellationToken ct)
    {
        var buffer = new ArrayBufferWriter<byte>();
        // The using block ends before the send because disposing the writer flushes its output
        // into buffer.
        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartObject();
            writer.WriteNumber("op", op);
            writer.WriteStartObject("d");
            // writeD writes only the fields inside d; the envelope around them is always op plus
            // d.
            writeD(writer);
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
        await ws.SendAsync(buffer.WrittenMemory,
            WebSocketMessageType.Text, endOfMessage: true, ct).ConfigureAwait(false);
    }

    private static async Task<JsonDocument> ReceiveAsync(ClientWebSocket ws, int op, CancellationToken ct)
    {
        // 16 KB per read; a longer message is assembled in ms over several reads until
        // EndOfMessage.
        var buffer = new byte[16 * 1024];
        while (true)
        {
            using var ms = new MemoryStream();
            ValueWebSocketReceiveResult part;
            do
            {
                part = await ws.ReceiveAsync(buffer.AsMemory(), ct).ConfigureAwait(false);
                if (part.MessageType == WebSocketMessageType.Close)
                    throw new ObsClosedException((int)(ws.CloseStatus ?? 0));
                ms.Write(buffer, 0, part.Count);
            } while (!part.EndOfMessage);

            var doc = JsonDocument.Parse(ms.ToArray());
            // Frames with no op field, or another op, are discarded.
            if (doc.RootElement.TryGetProperty("op", out var o) && o.GetInt32() == op) return doc;
            doc.Dispose(); // an event, or a different answer — keep reading
        }
    }

    private void Drop()
    {
        // Aborted, not closed: a close handshake waits on OBS.
        _ws?.Abort();
        // Cleared so that RequestAsync's ??= dials on the next call.
        _ws?.Dispose();
        _ws = null;
    }

    public void Dispose()
    {
        Drop();
        // The socket is dropped before the gate is disposed.
        _gate.Dispose();
    }

    private sealed class ObsClosedException(int status) : IOException($"closed ({status})")
    {
        /// <summary>
        /// Read by ConnectAsync's catch filter to recognise a refused password.
        /// </summary>
        public int Status { get; } = status;
    }
}
