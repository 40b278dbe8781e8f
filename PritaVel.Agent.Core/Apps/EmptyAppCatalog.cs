/*
 * Supplies an app catalog that ignores its arguments and returns a completed task holding an empty
 * list.
 */
namespace PritaVel.Agent.Core.Apps;

/// <summary>Used when discovery is disabled: the catalog is always empty.</summary>
public sealed class EmptyAppCatalog : IAppCatalog
{
    public Task<IReadOnlyList<AppEntry>> GetAppsAsync(bool refresh, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<AppEntry>>(Array.Empty<AppEntry>());
}
