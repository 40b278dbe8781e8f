/*
 * The agent's current state for whoever shows it: the USB link that AdbManager reports and the
 * phones whose sessions are authenticated. Each change is logged.
 */
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core;

/// <summary>A phone connected and authenticated over one transport ("usb" or "lan").</summary>
public sealed record ActiveSession(string Id, string DeviceId, string DeviceName, string Transport);

public sealed class AgentStatus(ILogger<AgentStatus> log)
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, ActiveSession> _sessions = [];

    /// <summary>Null until AdbManager first reports.</summary>
    public UsbState? Usb { get; private set; }
    public string? UsbModel { get; private set; }

    public IReadOnlyList<ActiveSession> Sessions
    {
        get { lock (_gate) return [.. _sessions.Values]; }
    }

    public void SetUsb(UsbState state, string? model, string? message = null)
    {
        lock (_gate)
        {
            if (Usb == state && UsbModel == model) return;
            Usb = state;
            UsbModel = model;
        }
        log.LogInformation("USB: {State} {Model} {Message}", state, model, message);
    }

    public void SessionAuthenticated(ActiveSession session)
    {
        lock (_gate) _sessions[session.Id] = session;
        log.LogInformation("{Name} connected over {Transport}", session.DeviceName, session.Transport);
    }

    public void SessionEnded(string sessionId)
    {
        bool removed;
        lock (_gate) removed = _sessions.Remove(sessionId);
        if (removed) log.LogInformation("Session {Id} ended", sessionId);
    }
}
