/*
 * Builds the length-prefixed requests sent to the adb server and turns its text replies into
 * device records and forward pairs; nothing here does I/O.
 */
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace PritaVel.Agent.Adb;

public sealed record AdbDevice(string Serial, string State, string? Model, string? Product)
{
    /// <summary>
    /// Friendly name from the model property, which is what `adb devices -l` reports.
    /// Falls back to the serial.
    /// </summary>
    public string DisplayModel => Model?.Replace('_', '-') ?? Serial;
}

/// <summary>The length-prefixed request/response framing used by the adb server on port 5037.</summary>
public static class AdbProtocol
{
    /// <summary>4 hex digits of length followed by the payload, ASCII.</summary>
    public static byte[] FormatRequest(string payload)
    {
        var body = Encoding.ASCII.GetBytes(payload);
        // The length is written as lowercase hex with at least four digits, so "host:version" (12
        // bytes) is sent as "000chost:version".
        return [..Encoding.ASCII.GetBytes(body.Length.ToString("x4", CultureInfo.InvariantCulture)), ..body];
    }

    /// <summary>Parses `adb devices -l` output.</summary>
    public static IReadOnlyList<AdbDevice> ParseDeviceList(string text)
    {
        var devices = new List<AdbDevice>();
        // Blank lines are dropped, and trimming removes a trailing \r when lines end in CRLF.
        foreach (var raw in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = raw.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) continue; // serial + state is the minimum

            string? model = null, product = null;
            foreach (var prop in parts.Skip(2))
            {
                var idx = prop.IndexOf(':', StringComparison.Ordinal);
                // Skips tokens that have no colon or an empty key; "model:Pixel_7" yields key
                // "model" and value "Pixel_7", and other keys such as transport_id are ignored.
                if (idx <= 0) continue;
                switch (prop[..idx])
                {
                    case "model": model = prop[(idx + 1)..]; break;
                    case "product": product = prop[(idx + 1)..]; break;
                }
            }
            // The first two tokens are always taken as serial and state, and the properties after
            // them may come in any order.
            devices.Add(new AdbDevice(parts[0], parts[1], model, product));
        }
        return devices;
    }

    /// <summary>
    /// Parses `adb forward --list` / `adb reverse --list` output into (local, remote) tuples.
    /// The first column is skipped by position.
    /// </summary>
    public static IReadOnlyList<(string Local, string Remote)> ParseForwardList(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(p => p.Length >= 3)
            .Select(p => (p[1], p[2]))
            .ToList();
}
