/*
 * Contract for reversibly wrapping secret bytes: Protect output feeds Unprotect.
 */
namespace PritaVel.Agent.Core.Pairing;

/// <summary>Protects sensitive bytes at rest.</summary>
public interface ISecretProtector
{
    byte[] Protect(byte[] secret);
    byte[] Unprotect(byte[] protectedSecret);
}
