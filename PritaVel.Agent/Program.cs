/*
 * The agent's start: one host that creates the services, listens for phones on 127.0.0.1:UsbPort
 * (where the adb reverse forward leads) and, when WifiEnabled, on WifiPort on every interface,
 * hands each WebSocket to a Session, and runs AdbManager. Pairing codes are printed to the
 * console. The data folder is --data-dir, else PritaVel in the user's local application data.
 */
using System.Net;
using PritaVel.Agent.Adb;
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Apps;
using PritaVel.Agent.Core.Obs;
using PritaVel.Agent.Core.Pairing;
using PritaVel.Agent.Core.Profiles;
using PritaVel.Agent.Core.Storage;
using PritaVel.Agent.Transport;
using PritaVel.Agent.Windows.Obs;

namespace PritaVel.Agent;

public static class Program
{
    /// <summary>
    /// Builds the host, then runs it until it is shut down.
    /// </summary>
    public static Task Main(string[] args) => Build(args).RunAsync();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Messages from categories starting with Microsoft are logged only at Warning and above.
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        // Reads the data-dir configuration key, which the default configuration fills from a
        // --data-dir command-line argument.
        var paths = new AgentPaths(builder.Configuration["data-dir"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PritaVel"));
        // Created before the host is built, because the Kestrel ports and the ActionValidator
        // lambda read it. On a first run its constructor already writes the settings file. The
        // same instance is then registered as the singleton.
        var settings = new SettingsStore(paths);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            // Ports and WifiEnabled are read when Kestrel is configured, so changing them takes
            // effect only after a restart. The USB port accepts loopback connections only.
            kestrel.Listen(IPAddress.Loopback, settings.Current.UsbPort);
            if (settings.Current.WifiEnabled) kestrel.ListenAnyIP(settings.Current.WifiPort);
        });

        builder.Services
            .AddSingleton(paths)
            .AddSingleton(settings)
            .AddSingleton(TimeProvider.System)
            .AddSingleton<ISecretProtector, DataProtectionSecretProtector>()
            .AddSingleton<DeviceRegistry>()
            .AddSingleton<PairingService>()
            .AddSingleton(new ActionValidator(() => settings.Current.AllowedUrlSchemes))
            .AddSingleton<ProfileStore>()
            .AddSingleton<ObsClient>()
            .AddSingleton<IObsControl>(sp => sp.GetRequiredService<ObsClient>())
            .AddSingleton<IActionExecutor, ObsExecutor>()
            .AddSingleton<ActionEngine>()
            .AddSingleton<IAppCatalog, EmptyAppCatalog>()
            .AddSingleton<IconStore>()
            .AddSingleton<AgentStatus>()
            .AddSingleton<SessionManager>()
            .AddSingleton<SessionServices>()
            .AddHostedService<AdbManager>();

        var app = builder.Build();
        // One SessionServices instance is shared by every Session.
        var services = app.Services.GetRequiredService<SessionServices>();
        services.Pairing.CodeIssued += code => Console.WriteLine($"Pairing code for {code.DeviceName}: {code.Code}");

        app.UseWebSockets();
        app.Run(async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using var ws = await context.WebSockets.AcceptWebSocketAsync();
            // The connection is labelled "usb" when it arrived on UsbPort, and "lan" for any other
            // port.
            var transport = context.Connection.LocalPort == settings.Current.UsbPort ? "usb" : "lan";
            await new Session(ws, transport, services).RunAsync(context.RequestAborted);
        });
        return app;
    }
}
