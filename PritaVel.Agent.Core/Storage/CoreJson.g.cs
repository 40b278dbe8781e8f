using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace PritaVel.Agent.Core.Storage
{
    /// <summary>
    /// Source-generated JSON metadata for AOT-safe serialization.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.504")]
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, WriteIndented = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true, RespectNullableAnnotations = false, RespectRequiredConstructorParameters = false)]
    [JsonSerializable(typeof(global::PritaVel.Agent.Core.Profiles.ProfilesDocument))]
    [JsonSerializable(typeof(global::PritaVel.Agent.Core.Storage.AgentSettings))]
    [JsonSerializable(typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Apps.AppEntry>))]
    public sealed partial class CoreJson : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition>? _ActionDefinition;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.AppTarget>? _AppTarget;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ButtonStyle>? _ButtonStyle;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.DeckButton>? _DeckButton;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.GridPos>? _GridPos;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.GridSize>? _GridSize;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.IconRef>? _IconRef;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.Page>? _Page;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.Profile>? _Profile;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ProfilesDocument>? _ProfilesDocument;
        private JsonTypeInfo<global::PritaVel.Agent.Core.Storage.AgentSettings>? _AgentSettings;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>? _DictionaryStringJsonElement;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Apps.AppEntry>>? _ListAppEntry;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Pairing.PairedDevice>>? _ListPairedDevice;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.ActionDefinition>>? _ListActionDefinition;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.DeckButton>>? _ListDeckButton;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.Page>>? _ListPage;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.Profile>>? _ListProfile;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::System.Text.Json.JsonElement>>? _ListJsonElement;
        private JsonTypeInfo<global::System.Collections.Generic.List<string>>? _ListString;
        private JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
        private JsonTypeInfo<global::System.DateTimeOffset?>? _NullableDateTimeOffset;
        private JsonTypeInfo<global::System.Text.Json.JsonElement>? _JsonElement;
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<int?>? _NullableInt32;
        private JsonTypeInfo<long>? _Int64;
        private JsonTypeInfo<string>? _String;

        private const BindingFlags InstanceMemberBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private JsonTypeInfo<bool>? _Boolean;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<bool> Boolean => _Boolean ??= (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));

        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<bool?>? _NullableBoolean;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<bool?> NullableBoolean => _NullableBoolean ??= (JsonTypeInfo<bool?>)Options.GetTypeInfo(typeof(bool?));

        private JsonTypeInfo<bool?> Create_NullableBoolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool?>(options, out JsonTypeInfo<bool?> jsonTypeInfo))
            {
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<bool>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::PritaVel.Agent.Core.Apps.AppEntry>? _AppEntry;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::PritaVel.Agent.Core.Apps.AppEntry> AppEntry => _AppEntry ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Apps.AppEntry>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Apps.AppEntry));

        private JsonTypeInfo<global::PritaVel.Agent.Core.Apps.AppEntry> Create_AppEntry(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PritaVel.Agent.Core.Apps.AppEntry>(options, out JsonTypeInfo<global::PritaVel.Agent.Core.Apps.AppEntry> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::PritaVel.Agent.Core.Apps.AppEntry> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::PritaVel.Agent.Core.Apps.AppEntry((string)args[0], (string)args[1], (string)args[2], (global::PritaVel.Agent.Core.Profiles.AppTarget)args[3], (string)args[4]),
                    PropertyMetadataInitializer = _ => AppEntryPropInit(options),
                    ConstructorParameterMetadataInitializer = AppEntryCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetConstructor(InstanceMemberBindingFlags, binder: null, new Type[] { typeof(string), typeof(string), typeof(string), typeof(global::PritaVel.Agent.Core.Profiles.AppTarget), typeof(string) }, null),
                    SerializeHandler = AppEntrySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] AppEntryPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Apps.AppEntry),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Apps.AppEntry)obj).AppId,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AppId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetProperty("AppId", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: Type.EmptyTypes, modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Apps.AppEntry),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Apps.AppEntry)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetProperty("Name", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: Type.EmptyTypes, modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Apps.AppEntry),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Apps.AppEntry)obj).Kind,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetProperty("Kind", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: Type.EmptyTypes, modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<global::PritaVel.Agent.Core.Profiles.AppTarget>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Apps.AppEntry),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Apps.AppEntry)obj).Target,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Target",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetProperty("Target", InstanceMemberBindingFlags, binder: null, returnType: typeof(global::PritaVel.Agent.Core.Profiles.AppTarget), types: Type.EmptyTypes, modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<global::PritaVel.Agent.Core.Profiles.AppTarget>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Apps.AppEntry),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Apps.AppEntry)obj).IconHash,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IconHash",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Apps.AppEntry).GetProperty("IconHash", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: Type.EmptyTypes, modifiers: null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            return properties;
        }

        private void AppEntrySerializeHandler(Utf8JsonWriter writer, global::PritaVel.Agent.Core.Apps.AppEntry? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                string? propValue = value.AppId;
                if (propValue != null)
                {
                    writer.WriteString(PropName_appId, propValue);
                }
            }

            {
                string? propValue = value.Name;
                if (propValue != null)
                {
                    writer.WriteString(PropName_name, propValue);
                }
            }

            {
                string? propValue = value.Kind;
                if (propValue != null)
                {
                    writer.WriteString(PropName_kind, propValue);
                }
            }

            {
                global::PritaVel.Agent.Core.Profiles.AppTarget? propValue = value.Target;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_target);
                    JsonSerializer.Serialize(writer, propValue, AppTarget);
                }
            }

            {
                string? propValue = value.IconHash;
                if (propValue != null)
                {
                    writer.WriteString(PropName_iconHash, propValue);
                }
            }

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[]? AppEntryCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "AppId",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new()
            {
                Name = "Kind",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new()
            {
                Name = "Target",
                ParameterType = typeof(global::PritaVel.Agent.Core.Profiles.AppTarget),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new()
            {
                Name = "IconHash",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = true,
                DefaultValue = null,
                IsNullable = true
            }
        };

        private JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.DevicesFile>? _DevicesFile;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.DevicesFile> DevicesFile => _DevicesFile ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.DevicesFile>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile));

        private JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.DevicesFile> Create_DevicesFile(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PritaVel.Agent.Core.Pairing.DevicesFile>(options, out JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.DevicesFile> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::PritaVel.Agent.Core.Pairing.DevicesFile> objectInfo = new()
                {
                    ObjectCreator = () => new global::PritaVel.Agent.Core.Pairing.DevicesFile(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => DevicesFilePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile).GetConstructor(InstanceMemberBindingFlags, binder: null, Type.EmptyTypes, null),
                    SerializeHandler = DevicesFileSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] DevicesFilePropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Pairing.PairedDevice>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Pairing.DevicesFile)obj).Devices,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.DevicesFile)obj).Devices = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Devices",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.DevicesFile).GetProperty("Devices", InstanceMemberBindingFlags, binder: null, returnType: typeof(global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Pairing.PairedDevice>), types: Type.EmptyTypes, modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Pairing.PairedDevice>>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        private void DevicesFileSerializeHandler(Utf8JsonWriter writer, global::PritaVel.Agent.Core.Pairing.DevicesFile? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Pairing.PairedDevice>? propValue = value.Devices;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_devices);
                    ListPairedDeviceSerializeHandler(writer, propValue);
                }
            }

            writer.WriteEndObject();
        }

        private JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice>? _PairedDevice;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice> PairedDevice => _PairedDevice ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice));
    }
}
