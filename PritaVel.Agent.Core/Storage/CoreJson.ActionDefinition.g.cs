// Metadata for ActionDefinition, the type and its properties, as the System.Text.Json source
// generator writes it.
namespace PritaVel.Agent.Core.Storage
{
    using System.Text.Json;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class CoreJson
    {
        public JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition> ActionDefinition => _ActionDefinition ??= (JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition>)Options.GetTypeInfo(typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition));

        private JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition> Create_ActionDefinition(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PritaVel.Agent.Core.Profiles.ActionDefinition>(options, out JsonTypeInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::PritaVel.Agent.Core.Profiles.ActionDefinition>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::PritaVel.Agent.Core.Profiles.ActionDefinition()
                    {
                        Type = (string)args[0],
                    },
                    PropertyMetadataInitializer = _ => ActionDefinitionPropInit(options),
                    ConstructorParameterMetadataInitializer = ActionDefinitionCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::PritaVel.Agent.Core.Profiles.ActionDefinition>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ActionDefinitionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[18];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Type,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Type = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Type", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::PritaVel.Agent.Core.Profiles.AppTarget>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Target,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Target = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Target",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Target", InstanceMemberBindingFlags, null, typeof(global::PritaVel.Agent.Core.Profiles.AppTarget), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::PritaVel.Agent.Core.Profiles.AppTarget>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).WindowState,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).WindowState = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WindowState",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("WindowState", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Url,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Url = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Url", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Path,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Path = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Path", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Keys,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Keys = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Keys",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Keys", InstanceMemberBindingFlags, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Text,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Text = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Text",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Text", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).CharDelayMs,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).CharDelayMs = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CharDelayMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("CharDelayMs", InstanceMemberBindingFlags, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Command,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Command = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Command",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Command", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Level,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Level = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Level",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Level", InstanceMemberBindingFlags, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Step,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Step = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Step",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Step", InstanceMemberBindingFlags, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Ms,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Ms = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Ms",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Ms", InstanceMemberBindingFlags, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.ActionDefinition>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Steps,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Steps = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Steps",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Steps", InstanceMemberBindingFlags, null, typeof(global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.ActionDefinition>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::PritaVel.Agent.Core.Profiles.ActionDefinition>>(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).ContinueOnError,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).ContinueOnError = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ContinueOnError",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("ContinueOnError", InstanceMemberBindingFlags, null, typeof(bool?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).To,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).To = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "To",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("To", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).PageId,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).PageId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PageId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("PageId", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info15);

            var info16 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).ProfileId,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).ProfileId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ProfileId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("ProfileId", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[16] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info16);

            var info17 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition),
                Converter = null,
                Getter = static obj => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Scene,
                Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Profiles.ActionDefinition)obj).Scene = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Scene",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::PritaVel.Agent.Core.Profiles.ActionDefinition).GetProperty("Scene", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[17] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info17);

            return properties;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ActionDefinitionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Type",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
    }
}
