/*
 * Describes to System.Text.Json how the agent's settings, its list of app entries and its list of
 * paired devices map to JSON, using explicit getters, setters and write handlers rather than
 * member discovery at run time. The three public properties hand out JsonTypeInfo objects that are
 * resolved through the context's Options on first use and then cached. The Create_ methods build
 * collection metadata that pairs an object creator, used when reading, with a write handler that
 * emits the JSON directly, unless a runtime custom converter supplies the metadata instead.
 * AgentSettingsPropInit lists every settings property in a fixed order, routes unknown keys into
 * Extra and marks two members as non-nullable.
 */
#pragma warning disable SYSLIB0020

#pragma warning disable CS1591

namespace PritaVel.Agent.Core.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using PritaVel.Agent.Core.Apps;
    using PritaVel.Agent.Core.Pairing;
    using PritaVel.Agent.Core.Profiles;

    public sealed partial class CoreJson : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Metadata for the loose key/value bag that AgentSettings.Extra uses as its extension
        /// data.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, JsonElement>> DictionaryStringJsonElement
        {
            // The first read asks Options for the metadata and stores it in the backing field, and
            // later reads return the stored object. The cast holds because GetTypeInfo for a
            // closed generic type yields the matching JsonTypeInfo<T>.
            get => _DictionaryStringJsonElement ??= (JsonTypeInfo<Dictionary<string, JsonElement>>)Options.GetTypeInfo(typeof(Dictionary<string, JsonElement>));
        }

        /// <summary>
        /// Metadata for a whole JSON array of AppEntry items, cached the same way as the dictionary
        /// metadata above.
        /// </summary>
        public JsonTypeInfo<List<AppEntry>> ListAppEntry
        {
            get => _ListAppEntry ??= (JsonTypeInfo<List<AppEntry>>)Options.GetTypeInfo(typeof(List<AppEntry>));
        }

        public JsonTypeInfo<List<PairedDevice>> ListPairedDevice
        {
            // The global:: qualification names the same PairedDevice type that the using
            // directives already bring in, so the cast matches the typeof argument exactly.
            get => _ListPairedDevice ??= (JsonTypeInfo<List<global::PritaVel.Agent.Core.Pairing.PairedDevice>>)Options.GetTypeInfo(typeof(List<global::PritaVel.Agent.Core.Pairing.PairedDevice>));
        }

        /// <summary>
        /// Builds the dictionary metadata, letting a custom converter that is registered at run
        /// time take precedence over the handler defined here.
        /// </summary>
        private JsonTypeInfo<Dictionary<string, JsonElement>> Create_DictionaryStringJsonElement(JsonSerializerOptions options)
        {
            // When the helper reports success, its info is kept unchanged and only the originating
            // resolver is set below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, JsonElement>>(options, out JsonTypeInfo<Dictionary<string, JsonElement>> info))
            {
                // When reading, the serializer starts from the empty dictionary that ObjectCreator
                // returns and adds one entry per JSON property. When writing, SerializeHandler can
                // produce the object directly.
                JsonCollectionInfoValues<Dictionary<string, JsonElement>> objectInfo = new()
                {
                    ObjectCreator = static () => new Dictionary<string, JsonElement>(),
                    SerializeHandler = DictionaryStringJsonElementSerializeHandler
                };

                // Key type string and value type JsonElement let any JSON value be kept without
                // being interpreted.
                info = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, JsonElement>, string, JsonElement>(options, objectInfo);
                // A null number handling means this collection adds no override, so the number
                // handling set on the options applies.
                info.NumberHandling = null;
            }

            // Set on both branches, so even converter-supplied metadata is tied back to this
            // context.
            info.OriginatingResolver = this;
            return info;
        }

        /// <summary>
        /// Writes the dictionary as one JSON object. For example, a dictionary holding the key
        /// "theme" mapped to the string "dark" is written as {"theme":"dark"}, and an empty
        /// dictionary is written as {}.
        /// </summary>
        private void DictionaryStringJsonElementSerializeHandler(Utf8JsonWriter writer, Dictionary<string, JsonElement>? value)
        {
            // A null dictionary becomes a JSON null rather than an empty object, so a reader can
            // tell the two apart.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            foreach (KeyValuePair<string, JsonElement> entry in value)
            {
                // Keys are written exactly as stored: this handler applies no naming policy to
                // them, and entries appear in the order the dictionary enumerates them.
                writer.WritePropertyName(entry.Key);
                // Each value is passed back to JsonSerializer with the context's JsonElement
                // metadata, so nested objects and arrays are written out in full.
                JsonSerializer.Serialize(writer, entry.Value, JsonElement);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Same pattern as the dictionary factory: converter-supplied metadata if any, otherwise
        /// list metadata with a creator and a direct write handler.
        /// </summary>
        private JsonTypeInfo<List<AppEntry>> Create_ListAppEntry(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<AppEntry>>(options, out JsonTypeInfo<List<AppEntry>> info))
            {
                JsonCollectionInfoValues<List<AppEntry>> objectInfo = new()
                {
                    ObjectCreator = static () => new List<AppEntry>(),
                    SerializeHandler = ListAppEntrySerializeHandler
                };

                // When reading, each array element becomes an AppEntry that is added in order to
                // the new list from ObjectCreator.
                info = JsonMetadataServices.CreateListInfo<List<AppEntry>, AppEntry>(options, objectInfo);
                info.NumberHandling = null;
            }

            info.OriginatingResolver = this;
            return info;
        }

        /// <summary>
        /// Writes the list as a JSON array, with one element per AppEntry written by
        /// AppEntrySerializeHandler in index order. A null list gives null, and an empty list gives
        /// [].
        /// </summary>
        private void ListAppEntrySerializeHandler(Utf8JsonWriter writer, List<AppEntry>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Iterating by index walks the list in its stored order, so the order of apps is kept
            // from write to read.
            for (int i = 0; i < value.Count; i++)
            {
                AppEntrySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Returns the property descriptions for AgentSettings. The positions in the array are
        /// significant, because the nullability settings at the end address entries by index.
        /// </summary>
        private static JsonPropertyInfo[] AgentSettingsPropInit(JsonSerializerOptions options)
        {
            // Order is AgentId 0, UsbPort 1, WifiPort 2, WifiEnabled 3, BluetoothEnabled 4,
            // StartWithWindows 5, TelemetryOptIn 6, AdbPath 7, ObsPort 8, ObsPassword 9,
            // AllowedUrlSchemes 10, CheckForUpdates 11, WelcomeShown 12 and Extra 13, so inserting
            // or moving an entry shifts those indices. With JsonPropertyName left null, each JSON
            // name comes from PropertyName after the options' naming policy is applied; with no
            // policy, UsbPort is written as "UsbPort". ObsPort is an int?, so a JSON null or an
            // absent key leaves it null. Extra is the only entry with IsExtensionData true, so
            // JSON keys that match no other property are collected there on read and written back
            // as top-level properties on write, and they survive a round trip. Each
            // AttributeProviderFactory looks up its property by name and exact type, including
            // non-public members, only when attributes are requested.
            JsonPropertyInfo[] properties =
            [
                JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).AgentId,
                    Setter = static (obj, value) => ((AgentSettings)obj).AgentId = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "AgentId",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("AgentId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).UsbPort,
                    Setter = static (obj, value) => ((AgentSettings)obj).UsbPort = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "UsbPort",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("UsbPort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).WifiPort,
                    Setter = static (obj, value) => ((AgentSettings)obj).WifiPort = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "WifiPort",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("WifiPort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).WifiEnabled,
                    Setter = static (obj, value) => ((AgentSettings)obj).WifiEnabled = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "WifiEnabled",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("WifiEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).BluetoothEnabled,
                    Setter = static (obj, value) => ((AgentSettings)obj).BluetoothEnabled = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "BluetoothEnabled",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("BluetoothEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PritaVel.Agent.Core.Storage.AgentSettings),
                    Converter = null,
                    Getter = static obj => ((global::PritaVel.Agent.Core.Storage.AgentSettings)obj).StartWithWindows,
                    Setter = static (obj, value) => ((global::PritaVel.Agent.Core.Storage.AgentSettings)obj).StartWithWindows = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "StartWithWindows",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("StartWithWindows", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).TelemetryOptIn,
                    Setter = static (obj, value) => ((AgentSettings)obj).TelemetryOptIn = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "TelemetryOptIn",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("TelemetryOptIn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).AdbPath,
                    Setter = static (obj, value) => ((AgentSettings)obj).AdbPath = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "AdbPath",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("AdbPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<int?>(options, new JsonPropertyInfoValues<int?>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).ObsPort,
                    Setter = static (obj, value) => ((AgentSettings)obj).ObsPort = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ObsPort",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("ObsPort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).ObsPassword,
                    Setter = static (obj, value) => ((AgentSettings)obj).ObsPassword = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ObsPassword",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("ObsPassword", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<List<string>>(options, new JsonPropertyInfoValues<List<string>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).AllowedUrlSchemes,
                    Setter = static (obj, value) => ((AgentSettings)obj).AllowedUrlSchemes = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "AllowedUrlSchemes",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("AllowedUrlSchemes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(List<string>), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).CheckForUpdates,
                    Setter = static (obj, value) => ((AgentSettings)obj).CheckForUpdates = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "CheckForUpdates",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("CheckForUpdates", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).WelcomeShown,
                    Setter = static (obj, value) => ((AgentSettings)obj).WelcomeShown = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "WelcomeShown",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("WelcomeShown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), Array.Empty<Type>(), null),
                }),
                JsonMetadataServices.CreatePropertyInfo<Dictionary<string, JsonElement>>(options, new JsonPropertyInfoValues<Dictionary<string, JsonElement>>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(AgentSettings),
                    Converter = null,
                    Getter = static obj => ((AgentSettings)obj).Extra,
                    Setter = static (obj, value) => ((AgentSettings)obj).Extra = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = true,
                    NumberHandling = null,
                    PropertyName = "Extra",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(AgentSettings).GetProperty("Extra", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(Dictionary<string, JsonElement>), Array.Empty<Type>(), null),
                }),
            ];

            // Index 0 is AgentId. Marking both directions non-nullable means that, when the
            // options respect nullable annotations, writing a null AgentId or reading a JSON null
            // into it throws instead of passing silently. The setter's null-forgiving operator in
            // the array does not guard against this.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // Index 10 is AllowedUrlSchemes, treated the same way as AgentId. AdbPath and
            // ObsPassword keep their default nullability, so null is accepted for them.
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;

            // The caller receives the array as built, including the four nullability flags just
            // set.
            return properties;
        }
    }
}
