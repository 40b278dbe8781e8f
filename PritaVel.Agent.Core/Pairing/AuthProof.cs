/*
 * Turns a pairing token into an HMAC key, signs a challenge with it, makes nonces, checks nonces
 * sent by the peer and compares proofs. Compute joins the role, agent id, device id and both
 * nonces with '|' and takes an HMAC-SHA256 of the UTF-8 bytes. The two role strings make the
 * phone's proof and the agent's proof for the same challenge come out different. Both sides must
 * join the same fields in the same order.
 */
using System.Security.Cryptography;
using System.Text;

namespace PritaVel.Agent.Core.Pairing;

/// <summary>
/// Challenge/response proof that a peer holds the pairing token:
/// <code>
/// proof = Base64(HMAC(SHA256(token), "pritavel-auth-v1|agentId|deviceId|clientNonce|serverNonce"))
/// </code>
/// </summary>
public static class AuthProof
{
    /// <summary>
    /// Role tag for the proof the phone sends.
    /// </summary>
    public const string PhoneRole = "pritavel-auth-v1";
    /// <summary>
    /// Role tag for the proof the Agent sends back.
    /// </summary>
    public const string AgentRole = "pritavel-agent-v1";

    /// <summary>Token → HMAC key. The key is what got stored; use it everywhere.</summary>
    public static byte[] KeyFromToken(string token) => SHA256.HashData(Encoding.UTF8.GetBytes(token));

    public static string Compute(ReadOnlySpan<byte> key, string role, AuthChallenge c)
    {
        string[] parts =
        [
            role,
            c.AgentId,
            c.DeviceId,
            c.ClientNonce,
            c.ServerNonce
        ];
        // Example: role, agent "a", device "d" and nonces "n1" and "n2" give the message
        // "pritavel-auth-v1|a|d|n1|n2".
        byte[] data = Encoding.UTF8.GetBytes(string.Join(NonceSeparator, parts));
        return Convert.ToBase64String(HMACSHA256.HashData(key, data));
    }

    /// <summary>32 random bytes, base64-encoded.</summary>
    public static string NewNonce()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }

    /// <summary>
    /// NewNonce yields 44 characters (32 bytes of base64 with one '=' pad), which falls inside this
    /// 22 to 100 range.
    /// </summary>
    private const int MinNonceLength = 22;
    private const int MaxNonceLength = 100;
    private const char NonceSeparator = '|';

    /// <summary>Peer-supplied; a '|' would make the concatenation above ambiguous.</summary>
    public static bool IsValidNonce(string? nonce) =>
        nonce is { Length: >= MinNonceLength and <= MaxNonceLength }
        && nonce.IndexOf(NonceSeparator, StringComparison.Ordinal) < 0;

    public static bool Matches(string expected, string? actual)
    {
        if (actual is null)
        {
            return false;
        }
        // Both buffers are exactly the HMAC-SHA256 size. A string that decodes to more bytes fails
        // TryFromBase64String, and one that decodes to fewer fails the length check, so either way
        // the result is false.
        Span<byte> a = stackalloc byte[HMACSHA256.HashSizeInBytes];
        Span<byte> b = stackalloc byte[HMACSHA256.HashSizeInBytes];
        return Convert.TryFromBase64String(expected, a, out int read) && read == HMACSHA256.HashSizeInBytes
            && Convert.TryFromBase64String(actual, b, out int written) && written == HMACSHA256.HashSizeInBytes
            && CryptographicOperations.FixedTimeEquals(a, b);
    }
}
