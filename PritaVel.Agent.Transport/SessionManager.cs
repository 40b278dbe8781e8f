/*
 * Keeps the open sessions and joins the stores' events to them: a profile change goes to every
 * other authenticated session as a fresh profiles.data, and an unpaired phone's sessions are
 * closed. A store call made through AsOrigin is marked with its session for the length of the
 * call, so the change handler, raised on the same thread, can leave that session out.
 */
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Pairing;
using PritaVel.Agent.Core.Profiles;
using PritaVel.Agent.Protocol;

namespace PritaVel.Agent.Transport;

public sealed class SessionManager
{
    [ThreadStatic]
    private static Session? t_origin;

    private readonly ProfileStore _profiles;
    private readonly Lock _gate = new();
    private readonly List<Session> _sessions = [];

    public SessionManager(ProfileStore profiles, DeviceRegistry devices)
    {
        _profiles = profiles;
        profiles.Changed += OnProfilesChanged;
        devices.DeviceRemoved += OnDeviceRemoved;
    }

    public void Add(Session session)
    {
        lock (_gate) _sessions.Add(session);
    }

    public void Remove(Session session)
    {
        lock (_gate) _sessions.Remove(session);
    }

    /// <summary>Runs a store call on behalf of <paramref name="session"/>, which gets the reply rather than the broadcast.</summary>
    public static StoreResult AsOrigin(Session session, Func<StoreResult> func)
    {
        t_origin = session;
        try { return func(); }
        finally { t_origin = null; }
    }

    private List<Session> Sessions()
    {
        lock (_gate) return [.. _sessions];
    }

    private void OnProfilesChanged(long revision)
    {
        var origin = t_origin;
        var doc = _profiles.Snapshot();
        var env = Codec.Make("profiles.data", new ProfilesData(doc.Profiles, doc.ActiveProfileId, doc.DefaultProfileId, doc.Revision),
            ProtocolJson.Default.ProfilesData, null);
        foreach (var session in Sessions().Where(s => s != origin && s.IsAuthenticated))
            _ = session.SendAsync(env);
    }

    private void OnDeviceRemoved(string deviceId)
    {
        foreach (var session in Sessions().Where(s => s.DeviceId == deviceId))
            _ = session.CloseWithErrorAsync("UNAUTHENTICATED", "This phone was unpaired from the PC.");
    }
}
