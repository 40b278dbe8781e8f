using System.Text.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaVel.Agent.Tests;

/// <summary>Each job of a phone's session, through a real WebSocket to the agent as its start builds it.</summary>
public sealed class SessionTests
{
    private static string Type(JsonElement e) => e.GetProperty("type").GetString()!;
    private static JsonElement Payload(JsonElement e) => e.GetProperty("payload");
    private static string? ErrorCode(JsonElement e) => Payload(e).TryGetProperty("error", out var err) ? err.GetProperty("code").GetString() : Payload(e).GetProperty("code").GetString();

    [Fact]
    public async Task Hello_is_acknowledged_and_other_protocol_versions_are_refused()
    {
        await using var agent = await Agent.StartAsync();
        await using var phone = await Phone.ConnectAsync(agent);
        var ack = await phone.HelloAsync();
        Assert.Equal("hello.ack", Type(ack));
        Assert.Equal("m-hello", ack.GetProperty("replyTo").GetString());
        Assert.Equal(1, Payload(ack).GetProperty("protocol").GetInt32());
        Assert.False(Payload(ack).GetProperty("paired").GetBoolean());

        await phone.SendAsync("ping", v: 2);
        var error = (await phone.ReceiveAsync())!.Value;
        Assert.Equal("PROTOCOL_VERSION", ErrorCode(error));
        Assert.Equal(1, Payload(error).GetProperty("details").GetProperty("supported")[0].GetInt32());
    }

    [Fact]
    public async Task Ping_is_answered_before_hello_and_other_types_need_it()
    {
        await using var agent = await Agent.StartAsync();
        await using var phone = await Phone.ConnectAsync(agent);
        Assert.Equal("pong", Type(await phone.RequestAsync("ping")));
        Assert.Equal("UNAUTHENTICATED", ErrorCode(await phone.RequestAsync("profiles.get")));
        Assert.Null(await phone.ReceiveAsync());
    }

    [Fact]
    public async Task Pairing_with_the_printed_code_then_auth_also_after_a_restart()
    {
        var agent = await Agent.StartAsync();
        string token;
        await using (var phone = await Phone.ConnectAsync(agent))
        {
            token = await phone.PairAsync(agent);
            Assert.True(Payload(await phone.AuthAsync(token)).GetProperty("ok").GetBoolean());
            Assert.Single(agent.Services.Status.Sessions);
        }
        await agent.DisposeAsync();

        await using var again = await Agent.StartAsync(agent.DataDir);
        await using var phone2 = await Phone.ConnectAsync(again);
        var ack = await phone2.HelloAsync();
        Assert.True(Payload(ack).GetProperty("paired").GetBoolean());
        Assert.True(Payload(await phone2.AuthAsync(token)).GetProperty("ok").GetBoolean());
        Assert.False(Payload(await phone2.AuthAsync(token + "x")).GetProperty("ok").GetBoolean());
    }

    [Fact]
    public async Task Wrong_codes_fail_and_the_third_locks_pairing()
    {
        await using var agent = await Agent.StartAsync();
        await using var phone = await Phone.ConnectAsync(agent);
        await phone.HelloAsync();
        await phone.SendAsync("pair.request", new { deviceId = phone.DeviceId });
        var wrong = await agent.CodeAsync() == "000000" ? "000001" : "000000";
        Assert.Equal("PAIRING_FAILED", ErrorCode(await phone.RequestAsync("pair.confirm", new { code = wrong })));
        Assert.Equal("PAIRING_FAILED", ErrorCode(await phone.RequestAsync("pair.confirm", new { code = wrong })));
        Assert.Equal("PAIRING_LOCKED", ErrorCode(await phone.RequestAsync("pair.confirm", new { code = wrong })));
        Assert.Equal("PAIRING_LOCKED", ErrorCode(await phone.RequestAsync("pair.confirm", new { code = agent.LastCode })));
    }

    [Fact]
    public async Task Profiles_get_upsert_activate_and_delete()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        var data = Payload(await phone.RequestAsync("profiles.get"));
        Assert.Equal("p_main", data.GetProperty("activeProfileId").GetString());
        var revision = data.GetProperty("revision").GetInt64();

        var profile = JsonSerializer.Deserialize<JsonElement>(data.GetProperty("profiles")[0].GetRawText().Replace("\"p_main\"", "\"p_two\""));
        var upserted = await phone.RequestAsync("profile.upsert", new { profile, baseRevision = revision });
        Assert.Equal("profiles.data", Type(upserted));
        Assert.Equal(2, Payload(upserted).GetProperty("profiles").GetArrayLength());

        Assert.Equal("CONFLICT", ErrorCode(await phone.RequestAsync("profile.upsert", new { profile, baseRevision = revision })));
        var invalid = new { id = "bad id!", name = "x", grid = new { cols = 5, rows = 3 }, pages = new[] { new { id = "pg", name = "P", buttons = Array.Empty<object>() } } };
        Assert.Equal("VALIDATION_FAILED", ErrorCode(await phone.RequestAsync("profile.upsert", new { profile = invalid, baseRevision = revision + 1 })));

        var activated = await phone.RequestAsync("profile.activate", new { profileId = "p_two" });
        Assert.Equal("p_two", Payload(activated).GetProperty("activeProfileId").GetString());
        var deleted = await phone.RequestAsync("profile.delete", new { profileId = "p_two", baseRevision = revision + 2 });
        Assert.Equal("p_main", Payload(deleted).GetProperty("activeProfileId").GetString());
        Assert.Equal(1, Payload(deleted).GetProperty("profiles").GetArrayLength());
    }

    [Fact]
    public async Task A_profile_change_reaches_the_other_session()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        await using var other = await Phone.ConnectAsync(agent, "phone-0002");
        var token = await other.PairAsync(agent);
        await other.AuthAsync(token);

        var reply = await phone.RequestAsync("profile.activate", new { profileId = "p_main" });
        Assert.Equal("m-profile.activate", reply.GetProperty("replyTo").GetString());
        var pushed = (await other.ReceiveAsync())!.Value;
        Assert.Equal("profiles.data", Type(pushed));
        Assert.Equal(Payload(reply).GetProperty("revision").GetInt64(), Payload(pushed).GetProperty("revision").GetInt64());
    }

    [Fact]
    public async Task Actions_without_an_executor_are_disabled_and_presses_are_rate_limited()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        var media = new { action = new { type = "media", command = "next" } };
        var result = Payload(await phone.RequestAsync("action.execute", media));
        Assert.Equal("ACTION_DISABLED", result.GetProperty("error").GetProperty("code").GetString());

        for (var i = 0; i < 25; i++) await phone.SendAsync("action.execute", media);
        var codes = new List<string?>();
        for (var i = 0; i < 25; i++) codes.Add(ErrorCode((await phone.ReceiveAsync())!.Value));
        Assert.Contains("RATE_LIMITED", codes);
    }

    [Fact]
    public async Task Apps_list_is_empty()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        var apps = await phone.RequestAsync("apps.list", new { });
        Assert.Equal("apps.data", Type(apps));
        Assert.Equal(0, Payload(apps).GetProperty("apps").GetArrayLength());
    }

    [Fact]
    public async Task Icon_put_then_get()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        byte[] png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 16, 0, 0, 0, 16, 8, 6, 0, 0, 0];
        var put = Payload(await phone.RequestAsync("icon.put", new { pngBase64 = Convert.ToBase64String(png) }));
        var hash = put.GetProperty("hash").GetString();
        Assert.True(put.GetProperty("ok").GetBoolean());

        var bad = Payload(await phone.RequestAsync("icon.put", new { pngBase64 = Convert.ToBase64String([1, 2, 3]) }));
        Assert.Equal("VALIDATION_FAILED", bad.GetProperty("error").GetProperty("code").GetString());

        var icons = Payload(await phone.RequestAsync("icon.get", new { hashes = new[] { hash, hash, new string('0', 64) } })).GetProperty("icons");
        Assert.Equal(1, icons.GetArrayLength());
        Assert.Equal(png, Convert.FromBase64String(icons[0].GetProperty("pngBase64").GetString()!));
    }

    [Fact]
    public async Task Device_unpair_closes_the_session_and_forgets_the_phone()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        await phone.SendAsync("device.unpair", new { deviceId = phone.DeviceId });
        Assert.Equal("UNAUTHENTICATED", ErrorCode((await phone.ReceiveAsync())!.Value));
        Assert.False(agent.Services.Devices.IsPaired(phone.DeviceId));
    }

    [Fact]
    public async Task Obs_scenes_say_when_obs_cannot_be_reached()
    {
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        agent.Services.Settings.Current.ObsPort = Agent.FreePort();
        var reply = await phone.RequestAsync("obs.scenes");
        Assert.Equal("ACTION_TARGET_NOT_FOUND", ErrorCode(reply));
    }
}
