/*
 * Declares the entries shown in the phone's app picker and the interface that lists them; each
 * entry pairs a display name and kind with a launch target and an optional icon hash.
 * Contract for listing launchable apps, with optional refresh and cancellation.
 */
using PritaVel.Agent.Core.Profiles;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core.Apps;

/// <summary>
/// One installed application/game offered to the phone's app picker. <c>Target</c> is
/// exactly what a <c>launch</c> action stores, so the selection maps 1:1 onto the wire.
/// </summary>
public sealed record AppEntry(string AppId, string Name, string Kind, AppTarget Target, string? IconHash = null);

/// <summary>Enumerates launchable apps.</summary>
/// <remarks>Lists the applications offered to the phone's app picker.</remarks>
public interface IAppCatalog
{
    Task<IReadOnlyList<AppEntry>> GetAppsAsync(bool refresh, CancellationToken ct);
}
