/*
 * Contract for running one action; it advertises which action type strings it handles.
 */
using PritaVel.Agent.Core.Profiles;

namespace PritaVel.Agent.Core.Actions;

/// <summary>Executes one action payload.</summary>
public partial interface IActionExecutor
{
}
