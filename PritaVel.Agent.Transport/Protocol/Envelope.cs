/*
 * The frame every WebSocket message travels in, and Codec, which reads and writes it. The payload
 * stays raw JSON until a handler reads it as the type its message carries.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace PritaVel.Agent.Protocol;

/// <summary>
/// One message: protocol version, type, the message's own id, the id of the message it answers
/// and the payload.
/// </summary>
public sealed record Envelope(int V, string Type, string? Id, string? ReplyTo = null, JsonElement? Payload = null);

public static class ProtocolInfo
{
    /// <summary>Protocol versions this agent speaks.</summary>
    public static readonly int[] Supported = [1];
}

public static class Codec
{
    private static readonly JsonElement s_emptyObject = JsonDocument.Parse("{}").RootElement;

    /// <exception cref="JsonException">Not an envelope.</exception>
    public static Envelope Parse(byte[] frame) =>
        JsonSerializer.Deserialize(frame, ProtocolJson.Default.Envelope) ?? throw new JsonException("The message is null.");

    /// <summary>The payload as <typeparamref name="T"/>; a missing payload reads as {}.</summary>
    /// <exception cref="JsonException">The payload doesn't fit the type.</exception>
    public static T Read<T>(Envelope env, JsonTypeInfo<T> typeInfo) =>
        (env.Payload ?? s_emptyObject).Deserialize(typeInfo) ?? throw new JsonException("The payload is null.");

    public static Envelope Make<T>(string type, T payload, JsonTypeInfo<T> typeInfo, string? replyTo) =>
        new(1, type, Guid.NewGuid().ToString("N")[..12], replyTo, JsonSerializer.SerializeToElement(payload, typeInfo));

    public static byte[] Serialize(Envelope env) => JsonSerializer.SerializeToUtf8Bytes(env, ProtocolJson.Default.Envelope);
}
