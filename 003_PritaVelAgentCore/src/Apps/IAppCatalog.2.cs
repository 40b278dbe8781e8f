/*
 * Contract for listing launchable apps, with optional refresh and cancellation.
 */
namespace PritaVel.Agent.Core.Apps;

/// <summary>Enumerates launchable apps.</summary>
public interface IAppCatalog
{
    Task<IReadOnlyList<AppEntry>> GetAppsAsync(bool refresh, CancellationToken ct);
}
