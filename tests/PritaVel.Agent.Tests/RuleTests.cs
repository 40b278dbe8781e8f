using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Pairing;
using PritaVel.Agent.Core.Profiles;

namespace PritaVel.Agent.Tests;

/// <summary>The rules the jobs rest on.</summary>
public sealed class RuleTests
{
    private static readonly ActionValidator s_actions = ActionValidator.WithSchemes("https");

    [Fact]
    public void ActionValidator_checks_each_type_and_multi_limits()
    {
        Assert.Empty(s_actions.Validate(new ActionDefinition { Type = "openUrl", Url = "https://x.test" }));
        Assert.Contains("URL scheme 'http' is not allowed", s_actions.Validate(new ActionDefinition { Type = "openUrl", Url = "http://x.test" }));
        Assert.Contains("keys must not repeat", s_actions.Validate(new ActionDefinition { Type = "hotkey", Keys = ["ctrl", "CTRL"] }));
        Assert.Contains("delay is only allowed inside a multi-action", s_actions.Validate(new ActionDefinition { Type = "delay", Ms = 100 }));
        var nested = new ActionDefinition { Type = "multi", Steps = [new ActionDefinition { Type = "multi", Steps = [] }] };
        Assert.Contains("step 1: multi-actions cannot be nested", s_actions.Validate(nested));
        Assert.Contains("unknown obs command", s_actions.Validate(new ActionDefinition { Type = "obs", Command = "explode" }));
    }

    [Fact]
    public void ProfileValidator_reports_ids_grid_and_positions()
    {
        var doc = StarterProfile.CreateDocument();
        Assert.Empty(ProfileValidator.ValidateDocument(doc, s_actions));
        var profile = doc.Profiles[0];
        profile.Pages[0].Buttons[1].Pos = new GridPos(0, 0);
        profile.Pages[0].Buttons[2].Pos = new GridPos(9, 0);
        var errors = ProfileValidator.ValidateProfile(profile, null!);
        Assert.Contains(errors, e => e.Contains("another button already uses (0,0)"));
        Assert.Contains(errors, e => e.Contains("outside the 5×3 grid"));
        profile.Grid = new GridSize(9, 3);
        Assert.Single(ProfileValidator.ValidateProfile(profile, null!));
    }

    [Fact]
    public void ProfileMigrations_keep_a_version_1_document()
    {
        var doc = StarterProfile.CreateDocument();
        Assert.Same(doc, ProfileMigrations.Migrate(doc));
    }

    [Fact]
    public void AuthProof_separates_roles_and_rejects_bad_nonces()
    {
        var key = AuthProof.KeyFromToken("token");
        var c = new AuthChallenge("a", "d", AuthProof.NewNonce(), AuthProof.NewNonce());
        var phone = AuthProof.Compute(key, AuthProof.PhoneRole, c);
        Assert.True(AuthProof.Matches(phone, AuthProof.Compute(key, AuthProof.PhoneRole, c)));
        Assert.False(AuthProof.Matches(phone, AuthProof.Compute(key, AuthProof.AgentRole, c)));
        Assert.False(AuthProof.Matches(phone, null));
        Assert.False(AuthProof.IsValidNonce("short"));
        Assert.False(AuthProof.IsValidNonce(new string('a', 30) + "|"));
    }

    [Fact]
    public void PairingService_refuses_a_second_phone_while_a_code_is_live()
    {
        var dir = Directory.CreateTempSubdirectory("pritavel-").FullName;
        var paths = new PritaVel.Agent.Core.Storage.AgentPaths(dir);
        var devices = new DeviceRegistry(paths, TimeProvider.System,
            Microsoft.Extensions.Logging.Abstractions.NullLogger<DeviceRegistry>.Instance, new DataProtectionSecretProtector(paths));
        var pairing = new PairingService(devices, TimeProvider.System);
        Assert.True(pairing.Begin("phone-a", "A").Ok);
        Assert.Equal("PAIRING_LOCKED", pairing.Begin("phone-b", "B").Error!.Code);
        Assert.Equal("PAIRING_FAILED", pairing.Confirm("phone-b", "123456").Error!.Code);
        Assert.Equal("Android phone", PairingService.CleanName("\u202E\u0001 "));
    }
}
