using System.Text.Json;
using PritaVel.Agent.Core;
using PritaVel.Stubs.Adb;
using PritaVel.Stubs.Obs;

namespace PritaVel.Agent.Tests;

/// <summary>The jobs that reach outside the agent: OBS through its protocol, and the USB link through an adb server.</summary>
public sealed class StandInTests
{
    private static JsonElement Payload(JsonElement e) => e.GetProperty("payload");

    [Fact]
    public async Task Obs_scenes_and_an_obs_action_go_through_obs_websocket()
    {
        var obsPort = Agent.FreePort();
        await using var obs = await ObsStub.StartAsync(obsPort, "secret", ["Intro", "Game", "Outro"]);
        var (agent, phone) = await Phone.AuthenticatedAsync();
        await using var _a = agent;
        await using var _p = phone;
        // These are set after the agent starts, so the requests below depend on the new values
        // being used.
        agent.Services.Settings.Current.ObsPort = obsPort;
        agent.Services.Settings.Current.ObsPassword = "secret";

        var scenes = Payload(await phone.RequestAsync("obs.scenes"));
        Assert.Equal(["Intro", "Game", "Outro"], scenes.GetProperty("scenes").EnumerateArray().Select(s => s.GetString()));
        Assert.Equal("Intro", scenes.GetProperty("current").GetString());

        var ok = Payload(await phone.RequestAsync("action.execute", new { action = new { type = "obs", command = "switchScene", scene = "Game" } }));
        Assert.True(ok.GetProperty("ok").GetBoolean());
        Assert.Equal("Game", obs.CurrentScene);

        var missing = Payload(await phone.RequestAsync("action.execute", new { action = new { type = "obs", command = "switchScene", scene = "Nope" } }));
        Assert.Equal("ACTION_TARGET_NOT_FOUND", missing.GetProperty("error").GetProperty("code").GetString());
    }

    [Fact]
    public async Task Usb_state_follows_the_adb_server_and_the_reverse_forward_is_set_up()
    {
        var devices = Path.GetTempFileName();
        File.WriteAllText(devices, "");
        // 5037 is adb's default server port.
        await using var adb = AdbServerStub.Start(5037, devices);
        await using var agent = await Agent.StartAsync();
        var status = agent.Services.Status;

        await WaitFor(() => status.Usb == UsbState.Searching);
        File.WriteAllText(devices, "R58M123 unauthorized\n");
        await WaitFor(() => status.Usb == UsbState.Unauthorized);
        File.WriteAllText(devices, "R58M123 device Pixel_7\n");
        await WaitFor(() => status.Usb == UsbState.Connected);
        // The model reported as Pixel_7 is expected back with a hyphen in place of the underscore.
        Assert.Equal("Pixel-7", status.UsbModel);
        // The reverse forward maps the device's tcp port to the same port the agent listens on.
        Assert.Contains(("R58M123", $"tcp:{agent.Port}", $"tcp:{agent.Port}"), adb.Reverses);
    }

    [Fact]
    public async Task Usb_state_is_NoAdb_without_an_adb()
    {
        await using var agent = await Agent.StartAsync();
        await WaitFor(() => agent.Services.Status.Usb == UsbState.NoAdb);
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls every 10 ms for up to 1000 tries, about 10 seconds. The final assert makes a
        // timeout fail the test.
        for (var i = 0; !condition() && i < 1000; i++) await Task.Delay(10);
        Assert.True(condition());
    }
}
