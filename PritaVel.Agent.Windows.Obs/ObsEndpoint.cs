using PritaVel.Agent.Core.Storage;

namespace PritaVel.Agent.Windows.Obs;

/// <summary>
/// Where OBS's remote-control server listens, the password it asks for, and whether it is
/// switched on (null when that isn't known).
/// </summary>
public sealed record ObsEndpoint(int Port, string? Password, bool? Enabled = null);
