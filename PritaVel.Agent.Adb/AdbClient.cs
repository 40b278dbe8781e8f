/*
 * Talks to the adb server over its TCP host protocol on localhost: each request is one
 * AdbProtocol.FormatRequest frame, answered by OKAY or by FAIL and a length-prefixed message.
 * Requests for one device first switch the connection to it with host:transport.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace PritaVel.Agent.Adb;

/// <summary>The adb server answered FAIL.</summary>
public sealed class AdbException(string message) : Exception(message);

public sealed class AdbClient(int port)
{
    public async Task<bool> IsServerRunningAsync(CancellationToken ct)
    {
        try
        {
            using var client = await ConnectAsync(ct);
            await RequestAsync(client, "host:version", ct);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>The full device list, again each time it changes; ends when the server closes the connection.</summary>
    public async IAsyncEnumerable<IReadOnlyList<AdbDevice>> TrackDevicesAsync([EnumeratorCancellation] CancellationToken ct)
    {
        using var client = await ConnectAsync(ct);
        await RequestAsync(client, "host:track-devices-l", ct);
        while (await ReadStringAsync(client, ct) is { } text)
            yield return AdbProtocol.ParseDeviceList(text);
    }

    public async Task<IReadOnlyList<(string Local, string Remote)>> ListReversesAsync(string serial, CancellationToken ct)
    {
        using var client = await TransportAsync(serial, ct);
        await RequestAsync(client, "reverse:list-forward", ct);
        return AdbProtocol.ParseForwardList(await ReadStringAsync(client, ct) ?? "");
    }

    /// <summary>Connects the phone's <paramref name="remote"/> port to this PC's <paramref name="local"/> port.</summary>
    public async Task ReverseAsync(string serial, int local, int remote, CancellationToken ct)
    {
        using var client = await TransportAsync(serial, ct);
        await RequestAsync(client, $"reverse:forward:tcp:{remote};tcp:{local}", ct);
        // The first OKAY accepts the request, the second reports that the forward is set up.
        await ReadStatusAsync(client, ct);
    }

    public async Task ReconnectOfflineAsync(CancellationToken ct)
    {
        using var client = await ConnectAsync(ct);
        await RequestAsync(client, "host:reconnect-offline", ct);
        await ReadStringAsync(client, ct);
    }

    private async Task<TcpClient> ConnectAsync(CancellationToken ct)
    {
        var client = new TcpClient();
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port, ct);
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    private async Task<TcpClient> TransportAsync(string serial, CancellationToken ct)
    {
        var client = await ConnectAsync(ct);
        try
        {
            await RequestAsync(client, "host:transport:" + serial, ct);
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    private static async Task RequestAsync(TcpClient client, string request, CancellationToken ct)
    {
        await client.GetStream().WriteAsync(AdbProtocol.FormatRequest(request), ct);
        await ReadStatusAsync(client, ct);
    }

    private static async Task ReadStatusAsync(TcpClient client, CancellationToken ct)
    {
        var status = new byte[4];
        await client.GetStream().ReadExactlyAsync(status, ct);
        if (status.AsSpan().SequenceEqual("OKAY"u8)) return;
        throw new AdbException(await ReadStringAsync(client, ct) ?? Encoding.ASCII.GetString(status));
    }

    /// <summary>A 4-hex-digit length and that many bytes; null when the server closed the connection first.</summary>
    private static async Task<string?> ReadStringAsync(TcpClient client, CancellationToken ct)
    {
        var stream = client.GetStream();
        var header = new byte[4];
        if (await stream.ReadAtLeastAsync(header, 4, throwOnEndOfStream: false, ct) < 4) return null;
        var body = new byte[int.Parse(Encoding.ASCII.GetString(header), NumberStyles.HexNumber, CultureInfo.InvariantCulture)];
        await stream.ReadExactlyAsync(body, ct);
        return Encoding.UTF8.GetString(body);
    }
}
