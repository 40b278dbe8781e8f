/*
 * Gathers the agent's services into one record, so a session receives them together as a single
 * value.
 */
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Apps;
using PritaVel.Agent.Core.Obs;
using PritaVel.Agent.Core.Pairing;
using PritaVel.Agent.Core.Profiles;
using PritaVel.Agent.Core.Storage;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Transport;

/// <summary>
/// Properties are init-only, so the services cannot be reassigned after construction; a with
/// expression can make a copy that replaces one service, such as Time, and keeps the rest.
/// </summary>
public sealed record SessionServices(
    ProfileStore Profiles,
    DeviceRegistry Devices,
    PairingService Pairing,
    ActionEngine Actions,
    IAppCatalog Apps,
    IconStore Icons,
    IObsControl Obs,
    SettingsStore Settings,
    AgentStatus Status,
    SessionManager Manager,
    TimeProvider Time,
    ILoggerFactory Logs);
