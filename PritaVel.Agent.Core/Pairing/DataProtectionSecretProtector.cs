using Microsoft.AspNetCore.DataProtection;
using PritaVel.Agent.Core.Storage;

namespace PritaVel.Agent.Core.Pairing;

/// <summary>
/// Wraps pairing keys with ASP.NET Core Data Protection, its key ring kept in the data folder so
/// that keys wrapped before a restart unwrap after it. A failed unwrap throws
/// CryptographicException.
/// </summary>
public sealed class DataProtectionSecretProtector(AgentPaths paths) : ISecretProtector
{
    private readonly IDataProtector _protector = DataProtectionProvider
        .Create(new DirectoryInfo(paths.KeysDir), b => b.SetApplicationName("PritaVel"))
        .CreateProtector("PritaVel.Agent.Core.Pairing.DeviceRegistry");

    public byte[] Protect(byte[] secret) => _protector.Protect(secret);

    public byte[] Unprotect(byte[] protectedSecret) => _protector.Unprotect(protectedSecret);
}
