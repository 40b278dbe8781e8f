/*
 * The payloads of the messages a phone and the agent exchange, named by what Session sends and
 * reads. Members without a default must be present, and those that are not nullable must not be
 * null: ProtocolJson refuses such a payload.
 */
using System.Text.Json;
using PritaVel.Agent.Core;
using PritaVel.Agent.Core.Apps;
using PritaVel.Agent.Core.Profiles;

namespace PritaVel.Agent.Protocol;

/// <summary>hello: the first message of a connection.</summary>
public sealed record Hello(IReadOnlyList<int> Protocol, string DeviceId, string DeviceModel, string? ClientNonce = null);

/// <summary>hello.ack: ServerNonce is null when the phone's nonce was invalid; AgentProof is set only for a paired phone.</summary>
public sealed record HelloAck(string AgentVersion, string AgentId, string PcName, int Protocol, bool Paired,
    string? ServerNonce, string? AgentProof);

public sealed record PairRequest(string DeviceId, string? DeviceName = null);

public sealed record PairConfirm(string Code);

/// <summary>pair.result: the token on success, the only time it leaves the agent.</summary>
public sealed record PairResult(bool Ok, string? Token, string? AgentId, ErrorInfo? Error);

public sealed record AuthRequest(string DeviceId, string Proof);

public sealed record AuthResult(bool Ok, ErrorInfo? Error);

/// <summary>error: Details carries extra data, such as the supported protocol versions.</summary>
public sealed record ErrorPayload(string Code, string Message, JsonElement? Details = null);

public sealed record Empty;

public sealed record ProfilesData(List<Profile> Profiles, string? ActiveProfileId, string? DefaultProfileId, long Revision);

public sealed record ProfileUpsert(Profile Profile, long BaseRevision);

public sealed record ProfileDelete(string ProfileId, long BaseRevision);

public sealed record ProfileActivate(string ProfileId);

public sealed record ActionExecute(ActionDefinition Action);

public sealed record ActionResultPayload(bool Ok, long Ms, ErrorInfo? Error);

public sealed record AppsList(bool? Refresh = null);

public sealed record AppsData(IReadOnlyList<AppEntry> Apps);

public sealed record ObsScenesData(IReadOnlyList<string> Scenes, string? Current);

public sealed record IconGet(IReadOnlyList<string> Hashes);

public sealed record IconData(IReadOnlyList<IconBlob> Icons);

public sealed record IconBlob(string Hash, string PngBase64);

public sealed record IconPut(string PngBase64);

public sealed record IconPutResult(bool Ok, string? Hash, ErrorInfo? Error);

public sealed record DeviceUnpair(string DeviceId);
