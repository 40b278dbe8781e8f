#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CA1869 // Cache and reuse 'JsonSerializerOptions' instances
namespace PritaVel.Agent.Core.Storage
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using PritaVel.Agent.Core.Apps;
    using PritaVel.Agent.Core.Pairing;
    using PritaVel.Agent.Core.Profiles;

    public sealed partial class CoreJson : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        private JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice> Create_PairedDevice(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PritaVel.Agent.Core.Pairing.PairedDevice>(options, out JsonTypeInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::PritaVel.Agent.Core.Pairing.PairedDevice>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::PritaVel.Agent.Core.Pairing.PairedDevice()
                    {
                        DeviceId = (string)args[0],
                        Name = (string)args[1],
                    },
                    PropertyMetadataInitializer = _ => PairedDevicePropInit(options),
                    ConstructorParameterMetadataInitializer = PairedDeviceCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = PairedDeviceSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::PritaVel.Agent.Core.Pairing.PairedDevice>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] PairedDevicePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[6];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).DeviceId,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).DeviceId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeviceId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property0 = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0] = property0;
            property0.IsRequired = true;
            property0.IsGetNullable = false;
            property0.IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).Name,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property1 = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1] = property1;
            property1.IsRequired = true;
            property1.IsGetNullable = false;
            property1.IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).ProtectedKey,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).ProtectedKey = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ProtectedKey",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("ProtectedKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).TokenHash,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).TokenHash = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TokenHash",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("TokenHash", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

            var info4 = new JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).PairedAt,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).PairedAt = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PairedAt",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("PairedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice),
                Converter = null,
                Getter = static (obj) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).LastSeen,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Pairing.PairedDevice)obj).LastSeen = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastSeen",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Pairing.PairedDevice).GetProperty("LastSeen", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info5);

            return properties;
        }

        private void PairedDeviceSerializeHandler(Utf8JsonWriter writer, global::PritaVel.Agent.Core.Pairing.PairedDevice? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::System.String? __value_DeviceId = value.DeviceId;
            if (__value_DeviceId != null)
            {
                writer.WriteString(PropName_deviceId, __value_DeviceId);
            }

            global::System.String? __value_Name = value.Name;
            if (__value_Name != null)
            {
                writer.WriteString(PropName_name, __value_Name);
            }

            global::System.String? __value_ProtectedKey = value.ProtectedKey;
            if (__value_ProtectedKey != null)
            {
                writer.WriteString(PropName_protectedKey, __value_ProtectedKey);
            }

            global::System.String? __value_TokenHash = value.TokenHash;
            if (__value_TokenHash != null)
            {
                writer.WriteString(PropName_tokenHash, __value_TokenHash);
            }

            writer.WriteString(PropName_pairedAt, value.PairedAt);

            global::System.DateTimeOffset? __value_LastSeen = value.LastSeen;
            if (__value_LastSeen != null)
            {
                writer.WritePropertyName(PropName_lastSeen);
                JsonSerializer.Serialize(writer, __value_LastSeen, NullableDateTimeOffset);
            }

            writer.WriteEndObject();
        }
        private static JsonParameterInfoValues[] PairedDeviceCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "DeviceId",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };
    }
}
#pragma warning restore CA1869 // Cache and reuse 'JsonSerializerOptions' instances
#pragma warning restore CS0219 // Variable assigned but never used
#pragma warning restore CS0162 // Unreachable code
