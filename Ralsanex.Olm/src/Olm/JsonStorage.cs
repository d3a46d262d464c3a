using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Ralsanex.Kernos;

namespace Ralsanex.Olm.Json
{
    /// <summary>
    /// Stores objects as JSON (Newtonsoft, with the DataContract names where a type has them and enums by name; JSON
    /// that does not fit the type asked for is an error).
    /// With a PropertyNameLookup, property names are written as, and read back from, the short names it holds.
    /// </summary>
    public class JsonStorage
    {
        private readonly JsonSerializerSettings settings;

        public JsonStorage()
        {
            var binder = new KnownTypesBinder();
            settings = new JsonSerializerSettings
            {
                // A value held in a property of another declared type (an object property holding a measurement)
                // carries its type name, so it reads back as what it was.
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = binder,
                ContractResolver = new KnownTypesContractResolver(binder),
                // JSON of another shape is an error (JsonSerializationException), not an empty object.
                MissingMemberHandling = MissingMemberHandling.Error,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                FloatParseHandling = FloatParseHandling.Double
            };
            settings.Converters.Add(new StringEnumConverter());
        }

        private JsonSerializer CreateSerializer()
        {
            return JsonSerializer.Create(settings);
        }

        /// <summary>Adds a short name for every property of the type and of the types it holds.</summary>
        public void FillPropertyNameLookup(PropertyNameLookup nameLookup, Type type)
        {
            var resolver = CreateSerializer().ContractResolver;
            var done = new HashSet<Type>();
            var pending = new Queue<Type>();
            pending.Enqueue(type);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current == null || !done.Add(current))
                {
                    continue;
                }
                var contract = resolver.ResolveContract(current);
                if (contract is JsonObjectContract objectContract)
                {
                    foreach (var property in objectContract.Properties.Where(p => !p.Ignored))
                    {
                        nameLookup.AddAuto(property.PropertyName);
                        pending.Enqueue(property.PropertyType);
                    }
                }
                else if (contract is JsonArrayContract arrayContract)
                {
                    pending.Enqueue(arrayContract.CollectionItemType);
                }
                else if (contract is JsonDictionaryContract dictionaryContract)
                {
                    pending.Enqueue(dictionaryContract.DictionaryValueType);
                }
            }
        }

        public object Load(Stream stream, Type objectType)
        {
            return Load(stream, objectType, null);
        }

        /// <summary>Reads one object; the stream is left open. Malformed JSON gives InvalidDataFormatException.</summary>
        public object Load(Stream stream, Type objectType, PropertyNameLookup nameLookup)
        {
            return Load(new StreamReader(stream), objectType, nameLookup);
        }

        public object Load(string json, Type objectType, PropertyNameLookup nameLookup)
        {
            using (var reader = new StringReader(json))
            {
                return Load(reader, objectType, nameLookup);
            }
        }

        private object Load(TextReader textReader, Type objectType, PropertyNameLookup nameLookup)
        {
            try
            {
                return CreateSerializer().Deserialize(new LookupJsonTextReader(textReader, nameLookup), objectType);
            }
            catch (JsonReaderException e)
            {
                throw new InvalidDataFormatException(null, e);
            }
        }

        public object LoadFromFile(string fileName, Type objectType)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Load(stream, objectType);
            }
        }

        public void Save(Stream stream, object value, Type objectType)
        {
            Save(stream, value, objectType, null);
        }

        /// <summary>Writes one object (nothing for null); the stream is left open.</summary>
        public void Save(Stream stream, object value, Type objectType, PropertyNameLookup nameLookup)
        {
            var streamWriter = new StreamWriter(stream, new System.Text.UTF8Encoding(false));
            var writer = new LookupJsonTextWriter(streamWriter, nameLookup);
            if (value != null)
            {
                CreateSerializer().Serialize(writer, value, objectType);
            }
            writer.Flush();
        }

        /// <summary>The JSON of the object, or an empty string for null.</summary>
        public string SaveToString(object value)
        {
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                var writer = new LookupJsonTextWriter(stringWriter, null);
                if (value != null)
                {
                    CreateSerializer().Serialize(writer, value);
                }
                writer.Flush();
                return stringWriter.ToString();
            }
        }

        /// <summary>Writes the object to a file; without overwrite an existing file is an error.</summary>
        public void SaveToFile(string fileName, object value, bool overwrite)
        {
            using (var stream = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
            {
                Save(stream, value, value?.GetType());
                stream.Flush(true);
            }
        }

        /// <summary>
        /// Binds type names only to the types met while (de)serializing and the types their [KnownType] attributes name.
        /// </summary>
        private class KnownTypesBinder : ISerializationBinder
        {
            private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> known = new System.Collections.Concurrent.ConcurrentDictionary<string, Type>();

            public void Register(Type type)
            {
                known[type.FullName ?? type.Name] = type;
                foreach (System.Runtime.Serialization.KnownTypeAttribute knownType in type.GetCustomAttributes(typeof(System.Runtime.Serialization.KnownTypeAttribute), true))
                {
                    if (knownType.Type != null)
                    {
                        known[knownType.Type.FullName ?? knownType.Type.Name] = knownType.Type;
                    }
                }
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                if (known.TryGetValue(typeName, out var type))
                {
                    return type;
                }
                throw new JsonSerializationException($"Type '{typeName}' is not a known type.");
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                Register(serializedType);
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }

        private class KnownTypesContractResolver : DefaultContractResolver
        {
            private readonly KnownTypesBinder binder;

            public KnownTypesContractResolver(KnownTypesBinder binder)
            {
                this.binder = binder;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                binder.Register(objectType);
                return base.CreateContract(objectType);
            }
        }

        private class LookupJsonTextReader : JsonTextReader
        {
            private readonly PropertyNameLookup lookup;

            public LookupJsonTextReader(TextReader reader, PropertyNameLookup lookup) : base(reader)
            {
                this.lookup = lookup;
                CloseInput = false;
            }

            public override bool Read()
            {
                var result = base.Read();
                if (result && lookup != null && TokenType == JsonToken.PropertyName && Value != null
                    && lookup.TryGetKeyName(Value.ToString(), out var keyName))
                {
                    SetToken(JsonToken.PropertyName, keyName);
                }
                return result;
            }
        }

        private class LookupJsonTextWriter : JsonTextWriter
        {
            private readonly PropertyNameLookup lookup;

            public LookupJsonTextWriter(TextWriter writer, PropertyNameLookup lookup) : base(writer)
            {
                this.lookup = lookup;
                CloseOutput = false;
            }

            public override void WritePropertyName(string name)
            {
                base.WritePropertyName(Shorten(name));
            }

            public override void WritePropertyName(string name, bool escape)
            {
                base.WritePropertyName(Shorten(name), escape);
            }

            private string Shorten(string name)
            {
                return lookup != null && lookup.TryGetLookupName(name, out var lookupName) ? lookupName : name;
            }
        }
    }

    /// <summary>
    /// Short names for property names, so that JSON sent over a slow link stays small. The device hands its table over
    /// when a connection opens.
    /// </summary>
    public class PropertyNameLookup
    {
        private readonly Dictionary<string, string> lookup;
        private int nextBuildValue;

        public PropertyNameLookup() : this(new Dictionary<string, string>())
        {
        }

        public PropertyNameLookup(Dictionary<string, string> lookup)
        {
            this.lookup = lookup ?? new Dictionary<string, string>();
            nextBuildValue = this.lookup.Count;
        }

        /// <summary>Property name to short name.</summary>
        public Dictionary<string, string> Lookup => lookup;

        public void Add(string keyName, string lookupName)
        {
            lookup[keyName] = lookupName;
        }

        /// <summary>Gives the name the next free short name (the counter in lowercase hex) unless it has one.</summary>
        public void AddAuto(string keyName)
        {
            if (lookup.ContainsKey(keyName))
            {
                return;
            }
            string shortName;
            do
            {
                shortName = nextBuildValue.ToString("x", CultureInfo.InvariantCulture);
                nextBuildValue++;
            }
            while (lookup.ContainsValue(shortName));
            lookup.Add(keyName, shortName);
        }

        public bool TryGetLookupName(string keyName, out string lookupName)
        {
            return lookup.TryGetValue(keyName, out lookupName);
        }

        public bool TryGetKeyName(string lookupName, out string keyName)
        {
            keyName = lookup.FirstOrDefault(p => p.Value == lookupName).Key;
            return !string.IsNullOrEmpty(keyName);
        }

        public static PropertyNameLookup FromJson(string json)
        {
            return new PropertyNameLookup(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
        }
    }
}
