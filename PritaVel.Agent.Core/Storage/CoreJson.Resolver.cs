/*
 * The rest of CoreJson that the checked-in pieces leave out: the constructors, Default, the
 * options that [JsonSourceGenerationOptions] names, the property names the write handlers use,
 * and GetTypeInfo. A type that those pieces describe gets its metadata from their Create_ method;
 * every other type (the profile types, lists and primitives) gets reflection metadata under the
 * same options.
 */
namespace PritaVel.Agent.Core.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class CoreJson
    {
        /// <summary>
        /// Options this context is built around. Writes use camelCase names, leave out null members
        /// and are indented. Reads skip JSON comments and accept trailing commas, so a hand-edited
        /// settings file that has either still parses.
        /// </summary>
        private static readonly JsonSerializerOptions s_defaultOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Fallback resolver for every type the explicit GetTypeInfo below does not match by exact
        /// type. It builds reflection metadata under whatever options it is given, so those types
        /// get the same naming and null rules as the rest.
        /// </summary>
        private static readonly DefaultJsonTypeInfoResolver s_reflection = new();

        /// <summary>
        /// Default is built on a copy of s_defaultOptions, not on the static instance itself. The
        /// copy becomes the options object bound to this context, while s_defaultOptions stays
        /// separate as the value GeneratedSerializerOptions reports.
        /// </summary>
        public static CoreJson Default { get; } = new(new JsonSerializerOptions(s_defaultOptions));

        public CoreJson() : base(null)
        {
        }

        public CoreJson(JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Tells the base class which options the metadata in this context was shaped for.
        /// </summary>
        protected override JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Each typed property resolves its metadata once through Options, then keeps it in its
        /// backing field. The cast holds because the resolvers below return a JsonTypeInfo&lt;T&gt;
        /// for typeof(T). AgentSettings comes from Create_AgentSettings. ProfilesDocument,
        /// AppTarget, JsonElement and DateTimeOffset? match no branch and come from s_reflection.
        /// </summary>
        public JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ProfilesDocument> ProfilesDocument => _ProfilesDocument ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ProfilesDocument>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Profiles.ProfilesDocument));
        public JsonTypeInfo<global::PritaVel.Agent.Core.Storage.AgentSettings> AgentSettings => _AgentSettings ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Storage.AgentSettings>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Storage.AgentSettings));
        public JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.AppTarget> AppTarget => _AppTarget ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.AppTarget>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Profiles.AppTarget));
        public JsonTypeInfo<global::System.Text.Json.JsonElement> JsonElement => _JsonElement ??= (JsonTypeInfo<global::System.Text.Json.JsonElement>)Options.GetTypeInfo(typeof(global::System.Text.Json.JsonElement));
        public JsonTypeInfo<global::System.DateTimeOffset?> NullableDateTimeOffset => _NullableDateTimeOffset ??= (JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));

        /// <summary>
        /// Goes through Options rather than straight to the resolver, so results are cached per
        /// options instance. A type without metadata yields null instead of an exception.
        /// </summary>
        public override JsonTypeInfo? GetTypeInfo(Type type)
        {
            Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// Matches by exact Type, so a derived type or a different generic argument misses every
        /// branch. For example, List&lt;PairedDevice&gt; is not listed and falls through to
        /// reflection. Only the nine listed types get the Create_ metadata.
        /// </summary>
        JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            if (type == typeof(bool)) return Create_Boolean(options);
            if (type == typeof(bool?)) return Create_NullableBoolean(options);
            if (type == typeof(global::PritaVel.Agent.Core.Apps.AppEntry)) return Create_AppEntry(options);
            if (type == typeof(List<global::PritaVel.Agent.Core.Apps.AppEntry>)) return Create_ListAppEntry(options);
            if (type == typeof(Dictionary<string, global::System.Text.Json.JsonElement>)) return Create_DictionaryStringJsonElement(options);
            if (type == typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile)) return Create_DevicesFile(options);
            if (type == typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice)) return Create_PairedDevice(options);
            if (type == typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition)) return Create_ActionDefinition(options);
            if (type == typeof(global::PritaVel.Agent.Core.Storage.AgentSettings)) return Create_AgentSettings(options);
            return s_reflection.GetTypeInfo(type, options);
        }

        /// <summary>
        /// Property names encoded once, in the camelCase form the naming policy produces, so the
        /// write handlers emit them without escaping them on every call.
        /// </summary>
        private static readonly JsonEncodedText PropName_appId = JsonEncodedText.Encode("appId");
        private static readonly JsonEncodedText PropName_name = JsonEncodedText.Encode("name");
        private static readonly JsonEncodedText PropName_kind = JsonEncodedText.Encode("kind");
        private static readonly JsonEncodedText PropName_target = JsonEncodedText.Encode("target");
        private static readonly JsonEncodedText PropName_iconHash = JsonEncodedText.Encode("iconHash");
        private static readonly JsonEncodedText PropName_devices = JsonEncodedText.Encode("devices");
        private static readonly JsonEncodedText PropName_deviceId = JsonEncodedText.Encode("deviceId");
        private static readonly JsonEncodedText PropName_protectedKey = JsonEncodedText.Encode("protectedKey");
        private static readonly JsonEncodedText PropName_tokenHash = JsonEncodedText.Encode("tokenHash");
        private static readonly JsonEncodedText PropName_pairedAt = JsonEncodedText.Encode("pairedAt");
        private static readonly JsonEncodedText PropName_lastSeen = JsonEncodedText.Encode("lastSeen");

        /// <summary>
        /// A converter registered in the options takes precedence over the object metadata.
        /// Otherwise AgentSettings is built with its parameterless constructor. Its properties come
        /// from AgentSettingsPropInit, which runs only when the serializer first asks for them.
        /// OriginatingResolver is set on both paths, so the metadata reports this context as its
        /// source.
        /// </summary>
        private JsonTypeInfo<global::PritaVel.Agent.Core.Storage.AgentSettings> Create_AgentSettings(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PritaVel.Agent.Core.Storage.AgentSettings>(options, out JsonTypeInfo<global::PritaVel.Agent.Core.Storage.AgentSettings> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::PritaVel.Agent.Core.Storage.AgentSettings>
                {
                    ObjectCreator = static () => new global::PritaVel.Agent.Core.Storage.AgentSettings(),
                    PropertyMetadataInitializer = _ => AgentSettingsPropInit(options),
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Scans options.Converters in order, and the first converter whose CanConvert accepts the
        /// type wins. A factory is asked for the concrete converter, and the type is then treated
        /// as a single value, not an object with properties. With no match it returns false.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            foreach (JsonConverter converter in options.Converters)
            {
                if (converter.CanConvert(typeof(TJsonMetadataType)))
                {
                    jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options,
                        converter is JsonConverterFactory factory ? factory.CreateConverter(typeof(TJsonMetadataType), options)! : converter);
                    return true;
                }
            }

            // The null! only satisfies the out parameter. Callers use jsonTypeInfo only after a
            // true result.
            jsonTypeInfo = null!;
            return false;
        }

        /// <summary>
        /// A null list is written as JSON null, and an empty list as []. Otherwise each device is
        /// written in list order through PairedDeviceSerializeHandler.
        /// </summary>
        private void ListPairedDeviceSerializeHandler(Utf8JsonWriter writer, List<global::PritaVel.Agent.Core.Pairing.PairedDevice>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                PairedDeviceSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
    }
}
