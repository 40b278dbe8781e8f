/*
 * Contract for reading the scene list from OBS, with cancellation.
 */
namespace PritaVel.Agent.Core.Obs;

/// <summary>OBS control.</summary>
public partial interface IObsControl
{
}
