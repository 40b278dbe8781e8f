namespace PritaVel.Agent.Core.Pairing
{
    /// <summary>
    /// Everything both sides must agree on for proofs to match: both ids plus the two nonces.
    /// </summary>
    public sealed record AuthChallenge(string AgentId, string DeviceId, string ClientNonce, string ServerNonce);
}
