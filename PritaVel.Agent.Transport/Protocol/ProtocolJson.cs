using System.Text.Json;
using System.Text.Json.Serialization;

namespace PritaVel.Agent.Protocol;

/// <summary>camelCase JSON for the envelope and every payload; a missing or null non-nullable member fails the read.</summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    RespectNullableAnnotations = true,
    RespectRequiredConstructorParameters = true)]
[JsonSerializable(typeof(Envelope))]
[JsonSerializable(typeof(Hello))]
[JsonSerializable(typeof(HelloAck))]
[JsonSerializable(typeof(PairRequest))]
[JsonSerializable(typeof(PairConfirm))]
[JsonSerializable(typeof(PairResult))]
[JsonSerializable(typeof(AuthRequest))]
[JsonSerializable(typeof(AuthResult))]
[JsonSerializable(typeof(ErrorPayload))]
[JsonSerializable(typeof(Empty))]
[JsonSerializable(typeof(ProfilesData))]
[JsonSerializable(typeof(ProfileUpsert))]
[JsonSerializable(typeof(ProfileDelete))]
[JsonSerializable(typeof(ProfileActivate))]
[JsonSerializable(typeof(ActionExecute))]
[JsonSerializable(typeof(ActionResultPayload))]
[JsonSerializable(typeof(AppsList))]
[JsonSerializable(typeof(AppsData))]
[JsonSerializable(typeof(ObsScenesData))]
[JsonSerializable(typeof(IconGet))]
[JsonSerializable(typeof(IconData))]
[JsonSerializable(typeof(IconPut))]
[JsonSerializable(typeof(IconPutResult))]
[JsonSerializable(typeof(DeviceUnpair))]
public sealed partial class ProtocolJson : JsonSerializerContext;
