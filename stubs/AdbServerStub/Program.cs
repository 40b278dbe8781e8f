// Stand-in for the adb server (host side of the Android Debug Bridge, TCP 5037) with a phone
// plugged in, used because no phone or adb can be had here. It speaks the adb host protocol
// for the few requests the agent uses. Start it with:
//   dotnet run --project stubs/AdbServerStub -- --port 5037 --devices devices.txt
// Devices file: one device per line, "serial state [model]", state is device, unauthorized or
// offline; blank lines and lines starting with # are ignored. The file is re-read when it
// changes, so a run edits it to plug in / authorize a phone.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PritaVel.Stubs.Adb;

public sealed class AdbServerStub : IAsyncDisposable
{
    private record Device(string Serial, string State, string? Model, int TransportId);

    private readonly TcpListener _listener;
    private readonly string _devicesFile;
    private readonly CancellationTokenSource _cts = new();
    private readonly ConcurrentDictionary<TcpClient, Task> _clients = new();
    private readonly List<(string Serial, string Remote, string Local)> _reverses = new();
    private Task _acceptLoop = Task.CompletedTask;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public IReadOnlyList<(string Serial, string Remote, string Local)> Reverses
    {
        get { lock (_reverses) return _reverses.ToArray(); }
    }

    private AdbServerStub(int port, string devicesFile)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _devicesFile = devicesFile;
    }

    public static AdbServerStub Start(int port, string devicesFile)
    {
        var stub = new AdbServerStub(port, devicesFile);
        stub._listener.Start();
        stub._acceptLoop = stub.AcceptLoopAsync();
        return stub;
    }

    private async Task AcceptLoopAsync()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                var client = await _listener.AcceptTcpClientAsync(_cts.Token);
                _clients[client] = Task.Run(() => ServeAsync(client));
            }
        }
        catch (Exception) when (_cts.IsCancellationRequested) { }
    }

    private async Task ServeAsync(TcpClient client)
    {
        try
        {
            using (client)
            {
                var stream = client.GetStream();
                var request = await ReadRequestAsync(stream);
                Console.WriteLine($"adb request: {request}");
                await HandleAsync(stream, request);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException) { }
        finally { _clients.TryRemove(client, out _); }
    }

    private async Task HandleAsync(NetworkStream stream, string request)
    {
        if (request == "host:version") { await SendAsync(stream, "OKAY" + Prefixed("0029")); return; }
        if (request is "host:track-devices" or "host:track-devices-l") { await TrackAsync(stream, request.EndsWith("-l")); return; }
        if (request == "host:reconnect-offline")
        {
            var offline = ReadDevices().Where(d => d.State == "offline").ToList();
            var text = offline.Count == 0 ? "done\n" : string.Concat(offline.Select(d => $"reconnecting {d.Serial} [offline]\n"));
            Console.Write(text);
            await SendAsync(stream, "OKAY" + Prefixed(text));
            return;
        }
        if (!request.StartsWith("host:transport:")) { await FailAsync(stream, "unknown host service"); return; }

        var serial = request["host:transport:".Length..];
        var device = ReadDevices().FirstOrDefault(d => d.Serial == serial);
        if (device is null) { await FailAsync(stream, $"device '{serial}' not found"); return; }
        if (device.State == "unauthorized") { await FailAsync(stream, "device unauthorized."); return; }
        if (device.State == "offline") { await FailAsync(stream, "device offline"); return; }
        await SendAsync(stream, "OKAY");

        var service = await ReadRequestAsync(stream);
        Console.WriteLine($"adb request ({serial}): {service}");
        if (service.StartsWith("reverse:forward:") && service.IndexOf(';') is var semi and > 0)
        {
            var remote = service["reverse:forward:".Length..semi];
            var local = service[(semi + 1)..];
            lock (_reverses)
            {
                _reverses.RemoveAll(r => r.Serial == serial && r.Remote == remote);
                _reverses.Add((serial, remote, local));
            }
            await SendAsync(stream, "OKAYOKAY");
        }
        else if (service == "reverse:list-forward")
        {
            var text = string.Concat(Reverses.Where(r => r.Serial == serial).Select(r => $"{r.Serial} {r.Remote} {r.Local}\n"));
            await SendAsync(stream, "OKAY" + Prefixed(text));
        }
        else await FailAsync(stream, "unknown service");
    }

    private async Task TrackAsync(NetworkStream stream, bool longForm)
    {
        await SendAsync(stream, "OKAY");
        // The client sends nothing more; a finished read means it went away.
        var clientGone = stream.ReadAsync(new byte[1], _cts.Token).AsTask();
        string? last = null;
        while (!clientGone.IsCompleted)
        {
            var text = string.Concat(ReadDevices().Select(d => longForm
                ? $"{d.Serial}\t{d.State}{(d.Model is null ? "" : $" model:{d.Model}")} transport_id:{d.TransportId}\n"
                : $"{d.Serial}\t{d.State}\n"));
            if (text != last) { await SendAsync(stream, Prefixed(text)); last = text; }
            await Task.WhenAny(clientGone, Task.Delay(200, _cts.Token));
        }
    }

    private List<Device> ReadDevices()
    {
        string[] lines;
        try { lines = File.ReadAllLines(_devicesFile); }
        catch (IOException) { return new(); }   // missing or being rewritten: no devices for now
        var devices = new List<Device>();
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var parts = line.Split((char[]?)null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) continue;
            devices.Add(new Device(parts[0], parts[1], parts.Length > 2 ? parts[2] : null, devices.Count + 1));
        }
        return devices;
    }

    private static string Prefixed(string text) => Encoding.UTF8.GetByteCount(text).ToString("x4") + text;

    private static Task FailAsync(NetworkStream stream, string message) => SendAsync(stream, "FAIL" + Prefixed(message));

    private static async Task SendAsync(NetworkStream stream, string text) => await stream.WriteAsync(Encoding.UTF8.GetBytes(text));

    private static async Task<string> ReadRequestAsync(NetworkStream stream)
    {
        var header = new byte[4];
        await stream.ReadExactlyAsync(header);
        var body = new byte[Convert.ToInt32(Encoding.ASCII.GetString(header), 16)];
        await stream.ReadExactlyAsync(body);
        return Encoding.ASCII.GetString(body);
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        _listener.Stop();
        foreach (var client in _clients.Keys) client.Close();
        await _acceptLoop;
        await Task.WhenAll(_clients.Values);
        _cts.Dispose();
    }
}

public static class Program
{
    public static async Task Main(string[] args)
    {
        int port = 5037;
        string devices = "devices.txt";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--devices") devices = args[++i];
        }
        await using var stub = AdbServerStub.Start(port, devices);
        Console.WriteLine($"adb stand-in listening on 127.0.0.1:{port}");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
    }
}
