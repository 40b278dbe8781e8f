/*
 * Contract for listing launchable apps, with optional refresh and cancellation.
 */
namespace PritaVel.Agent.Core.Apps;

/// <summary>Enumerates launchable apps.</summary>
public partial interface IAppCatalog
{
}
