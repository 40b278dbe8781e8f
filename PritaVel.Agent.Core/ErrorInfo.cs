namespace PritaVel.Agent.Core;

/// <summary>A reason code from <see cref="ErrorCodes"/> and a message for the user.</summary>
public sealed record ErrorInfo(string Code, string Message);
