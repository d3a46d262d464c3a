/*
 * Serializes objects to JSON and back through Newtonsoft.Json with one common configuration. A
 * contract resolver orders properties base class first and registers each resolved type, plus the
 * types its KnownType attributes name, in a binder that maps data contract names to types. A
 * converter writes TimeSpan values as ISO 8601 durations, and enums are written by name.
 * JsonStorage reads and writes strings, streams, byte arrays, files and JToken trees; its readers
 * and writers rename the "$type" metadata property to "__type" on output and back on input, and
 * can shorten property names through a PropertyNameLookup that FillPropertyNameLookup fills and
 * that saving and loading must share.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml;

using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

using Ralsanex.Kernos;

namespace Ralsanex.Opm.Core
{
	/// <summary>
	/// Holds no state of its own; all behavior is in the nested static Json class and the types
	/// nested inside it.
	/// </summary>
	public class OpmJsonStorage
	{
      public OpmJsonStorage()
      {}
		
		public static class Json
		{
			/// <summary>
			/// Metadata property name Newtonsoft.Json reads and writes for type names; the readers
			/// and writers below translate it to and from NEW_PROPERTY_TYPE_NAME.
			/// </summary>
			internal const string ORIGINAL_PROPERTY_TYPE_NAME = "$type";
			/// <summary>
			/// Name under which that type property appears in the JSON this code produces and
			/// accepts.
			/// </summary>
			internal const string NEW_PROPERTY_TYPE_NAME = "__type";
		
         /// <summary>
         /// Builds a new settings object on each call, with a new binder and contract resolver, so
         /// the binder's name map starts empty and fills only as contracts are resolved through
         /// this settings object.
         /// </summary>
         public static JsonSerializerSettings GetSettings()
         {
            var settings = new JsonSerializerSettings ()
            {
               TypeNameHandling = TypeNameHandling.None,
            };
            
            // The binder writes full assembly names only when the settings ask for the Full
            // assembly format; with the format left at its default it uses simple assembly names.
            var binder = new MyJsonSerializationBinder(settings.TypeNameAssemblyFormatHandling == TypeNameAssemblyFormatHandling.Full);
                   
            // The resolver gets the same binder so that each type it resolves is registered in the
            // binder's name map before BindToType may need to look it up.
            var contractResolver = new MyContractResolver(binder);
            // Types marked [Serializable] are then handled like any other class, through their
            // members, instead of having their fields serialized.
            contractResolver.IgnoreSerializableAttribute = true;
            settings.ContractResolver = contractResolver;
            
            settings.SerializationBinder = binder;
            // Handles TimeSpan and nullable TimeSpan; the StringEnumConverter added next writes
            // enum values by name instead of by number.
            settings.Converters.Add(new MyJsonConverter());
            settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            return settings;
         }
         
         /// <summary>
         /// Each call gets a serializer over freshly built settings, unrelated to any JsonStorage
         /// instance.
         /// </summary>
         public static JsonSerializer CreateSerializer()
         {
            return JsonSerializer.Create(Json.GetSettings());
         }
         
         /// <summary>
         /// Each static member below constructs a new JsonStorage, so every call resolves contracts
         /// and fills the binder map from scratch; reusing one JsonStorage instance keeps one
         /// settings object across calls.
         /// </summary>
         public static object Load(string json, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.Load(json, objectType);
         }
         
         /// <summary>
         /// Accepts a string, JObject, Stream or byte array; JsonStorage.TryLoad decides which
         /// reader each input goes to.
         /// </summary>
         public static bool TryLoad(object json, Type objectType, out object value)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.TryLoad(json, objectType, out value);
         }
         
         public static string SaveToString(object value)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.SaveToString(value);
         }
         
         public static string SaveToString(object value, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.SaveToString(value, objectType);
         }
         
         public static object Load(Stream stream, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.Load(stream, objectType);
         }
         
         
         public static void Save(Stream stream, object value)
         {
            JsonStorage storage = new JsonStorage ();
            storage.Save(stream, value);
         }
         
         
         public static void Save(Stream stream, object value, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            storage.Save(stream, value, objectType);
         }
         
         
         public static object LoadFromJsonObject(object jsonObject, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.LoadFromJsonObject(jsonObject, objectType);
         }
         
         public static object SaveToJsonObject(object value)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.SaveToJsonObject(value);
         }

         public static object SaveToJsonObject(object value, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.SaveToJsonObject(value, objectType);
         }
 
         public static object LoadFromFile(string fileName, Type objectType)
         {
            JsonStorage storage = new JsonStorage ();
            return storage.LoadFromFile(fileName, objectType);
         }
         
         /// <summary>
         /// With overwrite false the call fails when the file already exists.
         /// </summary>
         public static void SaveToFile(string fileName, object value, bool overwrite)
         {
            JsonStorage storage = new JsonStorage ();
            storage.SaveToFile(fileName, value, overwrite);
         }
         

         
         public static void SaveToFile(string fileName, object value, Type objectType, bool overwrite)
         {
            JsonStorage storage = new JsonStorage ();
            storage.SaveToFile(fileName, value, objectType, overwrite);
         }

			
         /// <summary>
         /// Keeps one settings object, and thus one binder and contract resolver, for its lifetime,
         /// so types resolved by PrepareType or by earlier calls stay registered in the binder for
         /// later loads through the same instance.
         /// </summary>
         public class JsonStorage
         {
            /// <summary>
            /// Built once in the constructor and reused by every serializer this instance creates.
            /// </summary>
            JsonSerializerSettings settings;
            
            public JsonStorage()
            {
               settings = GetSettings();
            }
            
            /// <summary>
            /// The loop body is empty because the walk itself has the effect: enumerating resolves
            /// each reachable object contract, and MyContractResolver registers every resolved type
            /// and its known types in the binder.
            /// </summary>
            public void PrepareType(Type type)
            {
               foreach(var contract in GetObjectContractEnumerator(type))
               {
               }
            }
            
            /// <summary>
            /// Gives every non-ignored property name of the type, and of each object type reachable
            /// from it, a short hex name through AddAuto. A name shared by several types gets one
            /// short name, since AddAuto skips keys already present. The filled lookup must then be
            /// passed to both the Save and the Load overloads that take one.
            /// </summary>
            public void FillPropertyNameLookup(PropertyNameLookup nameLookup, Type type)
            {
               foreach(var contract in GetObjectContractEnumerator(type))
               {
                  foreach(var p in contract.Properties)
                  {
                     if(p.Ignored == false)
                     {
                        nameLookup.AddAuto(p.PropertyName);
                     }
                  }
               }
            }
            
            
            public JsonSerializer CreateSerializer()
            {
               return JsonSerializer.Create(settings);
            }
            
            public object Load(string json, Type objectType)
            {        
               return this.Load(json, objectType, null);
            }
            
            /// <summary>
            /// Property names found among the lookup's short names are turned back into their full
            /// names as they are read; with a null lookup only "__type" is mapped back to "$type".
            /// </summary>
            public object Load(string json, Type objectType, PropertyNameLookup nameLookup)
            {        
               var serializer = this.CreateSerializer();
               using (var stringReader = new StringReader(json))
               {
                  using (var jsonTextReader = new MyJsonTextReader(stringReader, nameLookup))
                  {
                     return serializer.Deserialize(jsonTextReader, objectType);
                  }
               }
            }
            
            /// <summary>
            /// Chooses a reader by the runtime type of json, in the order non-empty string,
            /// JObject, Stream, byte array. It returns false with a null value only when json
            /// matches none of these, including null and the empty string; a deserialization error
            /// is thrown, not turned into false.
            /// </summary>
            public bool TryLoad(object json, Type objectType, out object value)
            {
               var serializer = this.CreateSerializer();
               
               // The string path reads without a property-name lookup, so only the "__type"
               // renaming applies to it.
               string jsonString = json as string;
               if(string.IsNullOrEmpty(jsonString) == false)
               {
                  using (var stringReader = new StringReader(jsonString))
                  {
                     using (var jsonTextReader = new MyJsonTextReader(stringReader))
                     {
                        value = serializer.Deserialize(jsonTextReader, objectType);
                        return true;
                     }
                  }
               }
               
               
               JObject jsonObject = json as JObject;
               if(jsonObject != null)
               {
                  // Reads from the given object itself, even when it is nested inside a larger
                  // tree.
                  using (var jTokenReader = new MyJTokenReader(jsonObject))
                  {
                     value = serializer.Deserialize(jTokenReader, objectType);
                     return true;
                  }
               }
               
               
               Stream stream = json as Stream; 
               if(stream != null)
               {
                  // The Stream and byte array paths go through Load, which wraps a
                  // JsonReaderException in InvalidDataFormatException; the string and JObject
                  // paths let it pass through unchanged.
                  value = this.Load(stream, objectType);
                  return true;
               }
               
               
               byte[] buffer = json as byte[];
               if(buffer != null)
               {
                  // The MemoryStream is a read-only view over the caller's array and is disposed
                  // when loading ends.
                  using(var memStream = new MemoryStream(buffer, false))
                  {
                     value = this.Load(memStream, objectType);
                     return true;
                  }
               }
               
               
               value = null;
               return false;
            }
            
            
            // Serialize to json buffer or string
            // Deserialize from json buffer
            public string SaveToString(object value)
            {
               var serializer = this.CreateSerializer();
               using (var stringWriter = new StringWriter())
               {
                  using (var jsonTextWriter = new MyJsonTextWriter(stringWriter))
                  {
                     if(value != null)
                     {
                        serializer.Serialize(jsonTextWriter, value);
                        // Flushing moves any buffered text into the StringWriter before its
                        // content is read below.
                        jsonTextWriter.Flush();
                     }
                     return stringWriter.ToString();
                  }
               }
            }
            
            public string SaveToString(object value, Type objectType)
            {        
               return this.SaveToString(value, objectType, null);
            }
            
            /// <summary>
            /// Serializes with objectType as the declared type; property names that are keys in
            /// propNameLookup are written under their short names, and "$type" always becomes
            /// "__type".
            /// </summary>
            public string SaveToString(object value, Type objectType, PropertyNameLookup propNameLookup)
            {      
               var serializer = this.CreateSerializer();
               using (var stringWriter = new StringWriter())
               {
                  using (var jsonTextWriter = new MyJsonTextWriter(stringWriter, propNameLookup))
                  {
                     if(value != null)
                     {
                        serializer.Serialize(jsonTextWriter, value, objectType);
                        jsonTextWriter.Flush();
                     }
                     return stringWriter.ToString();
                  }
               }
            }
            
            public object Load(Stream stream, Type objectType)
            {        
               return this.Load(stream, objectType, null);
            }
            
            public object Load(byte[] buffer, Type objectType)
            {    
               return this.Load(buffer, objectType, null);
            }
            
            /// <summary>
            /// The MemoryStream is a read-only view over the caller's array and is disposed when
            /// loading ends.
            /// </summary>
            public object Load(byte[] buffer, Type objectType, PropertyNameLookup nameLookup)
            {    
               using(MemoryStream stream = new MemoryStream (buffer, false))
               {
                  return this.Load(stream, objectType, nameLookup);
               }
            }
            
            /// <summary>
            /// The readers built here are not disposed, so the caller's stream stays open and
            /// remains the caller's to close. StreamReader reads UTF-8 unless a byte order mark
            /// says otherwise. Only a JsonReaderException is rewrapped as
            /// InvalidDataFormatException; other serialization errors propagate unchanged.
            /// </summary>
            public object Load(Stream stream, Type objectType, PropertyNameLookup nameLookup)
            {        
               try
               {
                  var serializer = this.CreateSerializer();
                  var jsonTextReader = new MyJsonTextReader(new StreamReader(stream), nameLookup);
                  return serializer.Deserialize(jsonTextReader, objectType);
               }
               catch(JsonReaderException e) 
               {
                  throw new InvalidDataFormatException(null, e);
               }
            }
            
            /// <summary>
            /// The StreamWriter writes UTF-8 without a byte order mark and is not disposed, so the
            /// stream stays open; Flush on the JSON writer passes the text on to the stream. A null
            /// value writes nothing at all.
            /// </summary>
            public void Save(Stream stream, object value)
            {
               var serializer = this.CreateSerializer();
               var jsonTextWriter = new MyJsonTextWriter(new StreamWriter(stream), null);
               if(value != null)
               {
                  serializer.Serialize(jsonTextWriter, value);
                  jsonTextWriter.Flush();
               }
            }
            
            public void Save(Stream stream, object value, Type objectType)
            {     
               this.Save(stream, value, objectType, null);
            }
            
            /// <summary>
            /// Same steps as the overload above, but serializes by objectType and shortens property
            /// names through nameLookup.
            /// </summary>
            public void Save(Stream stream, object value, Type objectType, PropertyNameLookup nameLookup)
            {      
               var serializer = this.CreateSerializer();
               var jsonTextWriter = new MyJsonTextWriter(new StreamWriter(stream), nameLookup);
               if(value != null)
               {
                  serializer.Serialize(jsonTextWriter, value, objectType);
                  jsonTextWriter.Flush();
               }
            }
            
            /// <summary>
            /// jsonObject must be a JToken; any other object fails the cast with
            /// InvalidCastException. Properties named "__type" in the tree are read as "$type".
            /// </summary>
            public object LoadFromJsonObject(object jsonObject, Type objectType)
            {
               var serializer = this.CreateSerializer();
               var jTokenReader = new MyJTokenReader((JToken)jsonObject);
               return serializer.Deserialize(jTokenReader, objectType);
            }
            
            /// <summary>
            /// Builds a JToken tree instead of text, with "$type" written as "__type". No
            /// PropertyNameLookup applies on this path, so property names stay in full.
            /// </summary>
            public object SaveToJsonObject(object value)
            {
               var serializer = this.CreateSerializer();
               using (MyJTokenWriter jsonTokenWriter = new MyJTokenWriter())
               {
                  serializer.Serialize(jsonTokenWriter, value);
                  jsonTokenWriter.Flush();
                  return jsonTokenWriter.Token;
               }
            }
            
            public object SaveToJsonObject(object value, Type objectType)
            {
               var serializer = this.CreateSerializer();
               using (MyJTokenWriter jsonTokenWriter = new MyJTokenWriter())
               {
                  serializer.Serialize(jsonTokenWriter, value, objectType);
                  jsonTokenWriter.Flush();
                  return jsonTokenWriter.Token;
               }
            }
            
            /// <summary>
            /// FileMode.Open throws when the file is missing; other readers may open the file at
            /// the same time, but no writer.
            /// </summary>
            public object LoadFromFile(string fileName, Type objectType)
            {
               using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
               {
                  return this.Load(stream, objectType);
               }
            }

            /// <summary>
            /// With overwrite true an existing file is truncated; with false the open throws an
            /// IOException when the file exists. Save has already flushed the JSON into the
            /// FileStream, and Flush(true) then asks the system to write it through to disk before
            /// the file is closed.
            /// </summary>
            public void SaveToFile(string fileName, object value, bool overwrite)
            {
               using(FileStream stream = new FileStream(fileName, (overwrite ? FileMode.Create : FileMode.CreateNew), FileAccess.ReadWrite, FileShare.None))
               {
                  this.Save(stream, value);
                  stream.Flush(true);
               }
            }
            
            
            /// <summary>
            /// Same steps as the overload above, serializing by objectType.
            /// </summary>
            public void SaveToFile(string fileName, object value, Type objectType, bool overwrite)
            {
               using(FileStream stream = new FileStream(fileName, (overwrite ? FileMode.Create : FileMode.CreateNew), FileAccess.ReadWrite, FileShare.None))
               {
                  this.Save(stream, value, objectType);
                  stream.Flush(true);
               }
            }
            
            /// <summary>
            /// Treats primitives, string, DateTime, TimeSpan, decimal and Guid, and arrays of them,
            /// as leaves the contract walk does not descend into. Only one array level is removed:
            /// int[] counts as native, but int[][] has element type int[], which is not primitive,
            /// so it returns false. Enums and Nullable types are not native here.
            /// </summary>
            internal static bool IsNativeType(Type type)
            {
               if(type.IsArray) type = type.GetElementType();
               
               if(
                  type.IsPrimitive == true 
                     || type == typeof(string)
                     || type == typeof(DateTime)
                     || type == typeof(TimeSpan)
                     || type == typeof(decimal)
                     || type == typeof(Guid)
               )
               {
                  return true;
               }
               return false;
            }
            
            
            /// <summary>
            /// Lazily walks, breadth first, the object contracts reachable from type: the type
            /// itself, its KnownType types, the types of its non-ignored non-native properties, and
            /// the element type of the first IEnumerable interface those property types implement.
            /// contractDone grows while the for loop reads it, and a type already in it is not
            /// added again, so cycles end. Nothing runs until enumeration, and each ResolveContract
            /// call also registers the type in the binder.
            /// </summary>
            internal IEnumerable<JsonObjectContract> GetObjectContractEnumerator(Type type)
            {
               // The root is always added, but if it is not an object contract, for example an
               // array, nothing is yielded and the walk ends there.
               JsonContract contract = settings.ContractResolver.ResolveContract(type);
               
               List<JsonContract> contractDone = new List<JsonContract> ();
               contractDone.Add(contract);
               
               for(int i = 0; i < contractDone.Count; i++)
               {
                  var objContract = contractDone[i] as JsonObjectContract;
                  if(objContract != null)
                  {
                     yield return objContract;
                     
                     // KnownType attributes are read here including those inherited from base
                     // classes.
                     var knownTypes = objContract.UnderlyingType.GetCustomAttributes(typeof(KnownTypeAttribute), true);
                     foreach (KnownTypeAttribute knownType in knownTypes)
                     {
                        bool canAdd = true;
                        foreach(JsonContract doneContract in contractDone)
                        {
                           if(doneContract.UnderlyingType == knownType.Type)
                           {
                              canAdd = false;
                              break;
                           }
                        }
                        if(canAdd)
                        {
                           contract = settings.ContractResolver.ResolveContract(knownType.Type) as JsonObjectContract;
                           if(contract != null)
                           {
                              contractDone.Add(contract);
                           }
                        }
                     }                     
                     
                     foreach(var property in objContract.Properties)
                     {      
                        if(property.Ignored == false && IsNativeType(property.PropertyType) == false)
                        {
                           bool canAdd = true;
                           foreach(JsonContract doneContract in contractDone)
                           {
                              if(doneContract.UnderlyingType == property.PropertyType)
                              {
                                 canAdd = false;
                                 break;
                              }
                           }
                           if(canAdd)
                           {
                              // A property whose type resolves to an array or dictionary contract
                              // is not added here; its element type is reached by the interface
                              // loop below.
                              contract = settings.ContractResolver.ResolveContract(property.PropertyType) as JsonObjectContract;
                              if(contract != null)
                              {
                                 contractDone.Add(contract);
                              }
                           }
                           
                           
                           // Only the first generic IEnumerable interface found is considered,
                           // because every branch below ends with break. For a List of Item
                           // property, Item is resolved and added if it gives an object contract
                           // and is not yet listed.
                           foreach(var interfaceType in property.PropertyType.GetInterfaces())
                           {
                              if(interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                              {
                                 var valueType = interfaceType.GetGenericArguments()[0];
                                 if(IsNativeType(valueType)) break;
                                    
                                 canAdd = true;
                                 foreach(JsonContract doneContract in contractDone)
                                 {
                                    if(doneContract.UnderlyingType == valueType)
                                    {
                                       canAdd = false;
                                       break;
                                    }
                                 }
                                 if(canAdd == false) break;
                                    
                                 contract = settings.ContractResolver.ResolveContract(valueType) as JsonObjectContract;
                                 if(contract == null) break;
                                    
                                 contractDone.Add(contract);
                                 break;
                              }
                           }
                        }
                     }
                  }
               }                     

            }
            
            

         }
         
         /// <summary>
         /// Reverses MyJTokenWriter: as each token is read, a property named "__type" is presented
         /// to the serializer as "$type".
         /// </summary>
         internal class MyJTokenReader : JTokenReader
         {
            public MyJTokenReader(JToken token) : base(token)
            {}
            
            public override bool Read()
            {
               bool result = base.Read();
               if(result && base.TokenType == JsonToken.PropertyName && base.Value != null)
               {
                  if(base.Value.Equals(NEW_PROPERTY_TYPE_NAME))
                  {
                     base.SetToken(JsonToken.PropertyName, ORIGINAL_PROPERTY_TYPE_NAME);
                  }
               }
               return result;
            }
         }
         
         
         /// <summary>
         /// Writes the serializer's "$type" metadata property as "__type", matched ordinally; every
         /// other name passes unchanged.
         /// </summary>
         internal class MyJTokenWriter : JTokenWriter
         {
            public MyJTokenWriter()
            {}
            
            public MyJTokenWriter(JContainer container) : base(container)
            {}
            
            public override void WritePropertyName(string name, bool escape)
            {
               if(string.Equals(name, ORIGINAL_PROPERTY_TYPE_NAME, StringComparison.Ordinal))
               {
                  name = NEW_PROPERTY_TYPE_NAME;
               }
            
               base.WritePropertyName(name, escape);
            }
         }

			
         /// <summary>
         /// Presents each property name that appears as a short name in the lookup under its full
         /// key name, so JSON written with a lookup reads back into the original members.
         /// </summary>
         internal class MyJsonTextReader : JsonTextReader
         {
            private readonly PropertyNameLookup lookup;
            
            public MyJsonTextReader(TextReader reader, PropertyNameLookup lookup = null)
               : base(reader)
            {
               // The supplied lookup is stored, not copied, so the Add below also writes the
               // "$type" entry into the caller's lookup; Add assigns through the indexer, so
               // building several readers over one lookup does not fail. Without a lookup only
               // this one mapping exists.
               this.lookup = lookup ?? new PropertyNameLookup();
               this.lookup.Add(ORIGINAL_PROPERTY_TYPE_NAME, NEW_PROPERTY_TYPE_NAME);
            }

            public override bool Read()
            {
               bool result = base.Read();
               
               string keyName; 
               // TryGetKeyName scans all keys for each property name read; a name that is no
               // lookup's short name is left as it is.
               if(result && base.TokenType == JsonToken.PropertyName && base.Value != null && lookup.TryGetKeyName(base.Value.ToString(), out keyName))
               {
                  base.SetToken(JsonToken.PropertyName, keyName);
               }
               return result;
            }
         }
         

			
         /// <summary>
         /// Writes each property name that is a key in the lookup under its short name; for example
         /// with the entry Name mapped to "0" a property Name is written as "0", and "$type" always
         /// becomes "__type".
         /// </summary>
         internal class MyJsonTextWriter : JsonTextWriter
         {
            
            private readonly PropertyNameLookup lookup;
            
            
            public MyJsonTextWriter(TextWriter writer, PropertyNameLookup lookup = null)
               : base(writer)
            {
               // The supplied lookup is stored, not copied, so the "$type" entry added next also
               // ends up in the caller's lookup.
               this.lookup = lookup ?? new PropertyNameLookup();
               this.lookup.Add(ORIGINAL_PROPERTY_TYPE_NAME, NEW_PROPERTY_TYPE_NAME);
            }

            public override void WritePropertyName(string name, bool escape)
            {
               string lookupName;
               if(lookup.TryGetLookupName(name, out lookupName))
               {
                  name = lookupName;
               }
               
               base.WritePropertyName(name, escape);
            }
         }
         
         
         /// <summary>
         /// Converts only TimeSpan and nullable TimeSpan values: it writes ISO 8601 durations and
         /// reads both that form and ordinary TimeSpan text.
         /// </summary>
         internal class MyJsonConverter : JsonConverter
         {
            public MyJsonConverter ()
            {}
            
         	/// <summary>
         	/// Determines whether this instance can convert the specified object type.
         	/// </summary>
         	/// <param name="objectType">Type of the object.</param>
         	/// <returns>
         	/// 	<c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
         	/// </returns>
            public override bool CanConvert(Type objectType)
            {
               bool nullable = false;
               if (objectType != null && objectType.IsGenericType)
               {
                  // A nullable TimeSpan is unwrapped so that the plain and the nullable type are
                  // both accepted.
                  nullable = objectType.GetGenericTypeDefinition() == typeof(Nullable<>);
               }
               
               var t = (nullable ? Nullable.GetUnderlyingType(objectType) : objectType);
               if(t == typeof(TimeSpan))
               {
                  return true;
               }
               
               return false;
            }
            
            /// <summary>
			/// Reads the JSON representation of the object.
			/// </summary>
			/// <param name="reader">The <see cref="Newtonsoft.Json.JsonReader"/> to read from.</param>
			/// <param name="objectType">Type of the object.</param>
			/// <param name="existingValue">The existing value of object being read.</param>
			/// <param name="serializer">The calling serializer.</param>
			/// <returns>The object value.</returns>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
               object value = existingValue;
               // A JSON null returns null without any parsing.
               if (reader.TokenType == JsonToken.Null)
               {
                  return null;
               }
               
               bool nullable = false;
               if (objectType != null && objectType.IsGenericType)
               {
                  nullable = objectType.GetGenericTypeDefinition() == typeof(Nullable<>);
               }
               
               Type t = (nullable ? Nullable.GetUnderlyingType(objectType) : objectType);
               try
               {
                  if(t == typeof(TimeSpan))
                  {
                     string time = reader.Value.ToString();
                     // Text starting with "P" is read as an ISO 8601 duration, for example
                     // "PT1H30M" gives 1:30:00, which is the form WriteJson produces; anything
                     // else goes to TimeSpan.Parse with the invariant culture, so "01:30:00" also
                     // works and a bare "5" means five days.
                     if(time.StartsWith("P"))//ISO 8601 format
                     {
                        value = XmlConvert.ToTimeSpan(time);
                     }
                     else
                     {
                        value = TimeSpan.Parse(time, CultureInfo.InvariantCulture);
                     }
                     return value;
                  }
               }
               catch (Exception ex)
               {
                  // Any parse failure, including a token that carries no value, is rethrown as
                  // JsonSerializationException naming the raw value and the target type, with the
                  // original exception inside.
                  throw new JsonSerializationException(string.Format(CultureInfo.InvariantCulture, "Error converting value {0} to type '{1}'.", reader.Value, objectType), ex);
               }
               return value;
            }

			/// <summary>
			/// Writes the JSON representation of the object.
			/// </summary>
			/// <param name="writer">The <see cref="Newtonsoft.Json.JsonWriter"/> to write to.</param>
			/// <param name="value">The value.</param>
			/// <param name="serializer">The calling serializer.</param>
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
               if (value == null)
               {
                  writer.WriteNull();
                  return;
               }

               // A boxed nullable TimeSpan arrives as a plain TimeSpan, so this one check covers
               // both types CanConvert accepts.
               Type t = value.GetType();
               if (t == typeof(TimeSpan))
               {
                  // XmlConvert writes the ISO 8601 duration form, for example 1 hour 30 minutes
                  // becomes "PT1H30M", which ReadJson's "P" branch reads back.
                  writer.WriteValue(XmlConvert.ToString((TimeSpan)value));
                  return;
               }
            }
         }         
         
         /// <summary>
         /// Extends the default resolver in two ways: each resolved type is registered with the
         /// binder, and properties come out grouped by declaring class, base class first, in a
         /// fixed order.
         /// </summary>
         internal class MyContractResolver : DefaultContractResolver
         {
            private MyJsonSerializationBinder binder;
         
            public MyContractResolver(MyJsonSerializationBinder binder)
            {
               this.binder = binder;
            }
            
            public override JsonContract ResolveContract(Type type)
            {
               // Runs on every call, also for types whose contract the base class has already
               // built; AddBaseType skips types already in its map.
               binder.AddBaseType(type);
               
               return base.ResolveContract(type);
            }
            
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
               IList<JsonProperty> baseProps = base.CreateProperties(type, memberSerialization);
               
               // For ThresholdValue, Warning is left out of written JSON when it equals NaN, and
               // ID when it is the empty string.
               if(type == typeof(Ralsanex.Kernos.Threshold.ThresholdValue))
               {
                  for(int i = 0; i < baseProps.Count; i++)
                  {
                     JsonProperty prop = baseProps[i];
                     if(string.Equals(prop.PropertyName, "Warning", StringComparison.Ordinal))
                     {
                        prop.DefaultValue = double.NaN;
                        prop.DefaultValueHandling = DefaultValueHandling.Ignore;
                     }
                     else if(string.Equals(prop.PropertyName, "ID", StringComparison.Ordinal))
                     {
                        prop.DefaultValue = string.Empty;//must default value to string.Empty.  prop.DefaultValue non null is used as a test for if this is the original ID named value.
                        prop.DefaultValueHandling = DefaultValueHandling.Ignore;
                     }
                  }
               }
               
               // For CustomID, Level is serialized even if its attributes would mark it ignored,
               // and it is not required when reading.
               if(type == typeof(Ralsanex.Kernos.Optical.CustomID))
               {
                  for(int i = 0; i < baseProps.Count; i++)
                  {
                     JsonProperty prop = baseProps[i];
                     if(string.Equals(prop.PropertyName, "Level", StringComparison.Ordinal))
                     {
                        prop.Ignored = false;
                        prop.Required = Required.Default;
                     }
                  }
               }
               
               List<JsonProperty> propsSorted = new List<JsonProperty> ();
               List<JsonProperty> propsSorted2 = new List<JsonProperty> ();

               // Walks from type up its base classes, stopping before object or ValueType, and
               // inserts each level's sorted properties in front of those already collected, so
               // base class properties come first. A property whose DeclaringType is not on this
               // chain is not returned.
               for (Type typeInner = type; typeInner != null && (typeInner != typeof(object) && typeInner != typeof(ValueType)); typeInner = typeInner.BaseType)
               {
                  propsSorted2.Clear();
                  foreach (JsonProperty prop in baseProps)
                  {
                     if (typeInner == prop.DeclaringType)
                     {
                        propsSorted2.Add(prop);
                     }
                  }

                  // Within one level, two ordered properties compare by Order, then by ordinal
                  // name; an ordered property sorts after an unordered one; two unordered ones
                  // compare by ordinal name. For example B with Order 2, A with Order 1, b and C
                  // come out as C, b, A, B, since "C" sorts below "b" ordinally.
                  propsSorted2.Sort((JsonProperty x, JsonProperty y) =>
                  {
                     int cmp;
                     if (x.Order != null)
                     {
                        if (y.Order != null)
                        {
                           cmp = x.Order.Value.CompareTo(y.Order.Value);
                           if (cmp == 0)
                           {
                              cmp = string.CompareOrdinal(x.PropertyName, y.PropertyName);
                           }
                           return cmp;
                        }
                     }
                     
                     if (x.Order != null)
                     {
                        return 1;
                     }
                     if (y.Order != null)
                     {
                        return -1;
                     }
                     
                     return string.CompareOrdinal(x.PropertyName, y.PropertyName);
                  });

                  propsSorted.InsertRange(0, propsSorted2);
               }
               return propsSorted;            
            }
         }
         
         
         //custom binder to align .Net typename assembly to non .Net  type name
         internal class MyJsonSerializationBinder : SerializationBinder, ISerializationBinder
         {
            /// <summary>
            /// Whether the full assembly name is written when binding to a name.
            /// </summary>
			bool useFullAssemblyName;

         	/// <summary>
         	/// Maps data contract names to .NET types.
         	/// </summary>
         	readonly Dictionary<string, Type> dataContractNameToType = new Dictionary<string, Type>();
         	
			/// <summary>
			/// Initializes a new instance of the <see cref="MyJsonSerializationBinder" /> class.
			/// </summary>
         	/// <param name="useFullAssemblyName">if set to <c>true</c> the full assembly name is written.</param>
			public MyJsonSerializationBinder (bool useFullAssemblyName)
			{
			    this.useFullAssemblyName = useFullAssemblyName;
			}
			
			/// <summary>
			/// Adds the type to serialize.
			/// </summary>
			/// <param name="baseType">The type.</param>
         	public void AddBaseType(Type baseType)
         	{
               // Primitives, arrays, nullable types, string, decimal, DateTime and TimeSpan are
               // never registered.
               if(baseType.IsPrimitive == false && baseType.IsArray == false)
               {
                  bool nullable = false;
                  if (baseType.IsGenericType)
                  {
                     nullable = baseType.GetGenericTypeDefinition() == typeof(Nullable<>);
                  }
               
                  if(nullable == false)
                  {
                     if (baseType != typeof(string)
                        && baseType != typeof(decimal)
                        && baseType != typeof(DateTime)
                        && baseType != typeof(TimeSpan)
                     )
   					{
            			// The lock guards the map because BindToType reads it under the same lock.
            			lock (this.dataContractNameToType)
                        {
                           // A type is walked only if it is not yet a value in the map; abstract
                           // types and object are never stored as values, so resolving one of them
                           // repeats this walk each time.
                           if(this.dataContractNameToType.ContainsValue(baseType) == false)
                           {
               					List<KnownTypeAttribute> knownTypes = new List<KnownTypeAttribute> ();
                              // The type itself is the first entry, so it is registered together
                              // with the types named by its KnownType attributes, inherited ones
                              // included.
                              knownTypes.Add(new KnownTypeAttribute(baseType));
                              foreach (KnownTypeAttribute knownType in baseType.GetCustomAttributes(typeof(KnownTypeAttribute), true))
                              {
                                 knownTypes.Add((KnownTypeAttribute)knownType);
                              }
                  
                              // The list grows while it is walked, so known types of known types
                              // are followed breadth first. A type already in the list is not
                              // added again, so a cycle between KnownType attributes ends.
                              for(int i = 0; i < knownTypes.Count; i++)
                              {
                                 var knownType = knownTypes[i];
                                 Type inType = knownType.Type;
                                 
                                 if(inType.IsAbstract == false && inType.IsArray == false && inType != typeof(object))
                                 {
                                    string name = GetDataContractName(inType);
                                    // The map is keyed by unqualified contract name, and a later
                                    // type with the same name replaces an earlier one; for example
                                    // two classes named Item in different namespaces, without
                                    // DataContract names, both map to "Item" and the last
                                    // registered wins.
                                    this.dataContractNameToType[name] = inType;
                                 }

                                 // Deeper KnownType attributes are read without inheritance,
                                 // unlike the first level above.
                                 foreach (KnownTypeAttribute knownType2 in inType.GetCustomAttributes(typeof(KnownTypeAttribute), false))
                                 {
                                    if(knownTypes.Exists(k => k.Type == knownType2.Type) == false)
                                    {
                                       knownTypes.Add((KnownTypeAttribute)knownType2);
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         
         	
            
         	/// <summary>
         	/// When overridden in a derived class, controls the binding of a serialized object to a type.
         	/// </summary>
         	/// <param name="assemblyName">Surrogate full name of the assembly.</param>
         	/// <param name="typeName">Type name of the object being deserialized.</param>
         	/// <returns>
         	/// The type of the object the formatter creates a new instance of.
         	/// </returns>
         	public override Type BindToType(string assemblyName, string typeName)
         	{
         	    // The name map is used only when no assembly name came with the type name, which
         	    // is the form BindToName writes; otherwise, or when the map has no entry,
         	    // Type.GetType is tried with name and assembly joined, and null is returned if
         	    // neither finds the type.
         	    Type type = null;
         	    if (string.IsNullOrEmpty(assemblyName))
         	    {
         	        lock (this.dataContractNameToType)
         	        {
         	            this.dataContractNameToType.TryGetValue(typeName, out type);
         	        }
         	    }
         	    
            		if (type == null)
         			type = Type.GetType(typeName + ", " + assemblyName);
         		return type;
         	}
         
         	/// <summary>
         	/// When overridden in a derived class, controls the binding of a serialized object to a type.
         	/// </summary>
         	/// <param name="serializedType">Specifies the System.Type of the object to
         	/// serialize.</param>
         	/// <param name="assemblyName">Full assembly name of the serialized object.</param>
         	/// <param name="typeName">Type name of the serialized object.</param>
         	public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
         	{
         		if (useFullAssemblyName) 
         		    assemblyName = serializedType.Assembly.FullName;
         		else
         		    assemblyName = serializedType.Assembly.GetName().Name;
                    typeName = serializedType.FullName;
                    
                    // The contract name replaces the assembly-qualified name and the assembly is
                    // dropped, so a class with [DataContract(Name = "Limit")] is written as
                    // "Limit"; it is found again only through a binder whose map holds that name.
                    string contractName = GetDataContractName(serializedType);
                    if(string.IsNullOrEmpty(contractName) == false)
                    {
                        assemblyName = null;
                        typeName = contractName;
                    }        
         	}
         
         	/// <summary>
         	/// Gets the name of the data contract, unqualified.
         	/// </summary>
         	/// <param name="type">The type.</param>
         	internal static string GetDataContractName(Type type)
         	{
         		// Prefers a non-empty DataContract name, then, only when there is no DataContract
         		// attribute at all, a non-empty CollectionDataContract name, else Type.Name;
         		// attributes on base classes are not considered. For a generic type with neither
         		// attribute, Type.Name keeps its arity suffix, for example "List`1".
         		string typeName = type.Name;
         		object[] attrs = type.GetCustomAttributes(typeof(DataContractAttribute), false);
         		if (attrs.Length > 0)
         		{
         			DataContractAttribute attr = (DataContractAttribute)attrs[0];
         			if (!string.IsNullOrEmpty(attr.Name)) typeName = attr.Name;
         		}
         		else
         		{
         			attrs = type.GetCustomAttributes(typeof(CollectionDataContractAttribute), false);
         			if (attrs.Length > 0)
         			{
         				CollectionDataContractAttribute attr = (CollectionDataContractAttribute)attrs[0];
         				if (!string.IsNullOrEmpty(attr.Name)) typeName = attr.Name;
         			}
         		}
         		return typeName;
         	}
         
         }
         
         
         
         
         /// <summary>
         /// Maps full property names, the keys, to short names, the values, for writers, and short
         /// names back to keys for readers. Writing and reading must use lookups with the same
         /// entries for names to round-trip.
         /// </summary>
         public class PropertyNameLookup
         {
            private readonly Dictionary<string, string> lookup;
            /// <summary>
            /// Starts at zero for every instance, including one built from an existing dictionary.
            /// AddAuto skips any short name that is already in use.
            /// </summary>
            private int nextBuildValue;


            public PropertyNameLookup() : this(new Dictionary<string, string>())
            {}
            
            public PropertyNameLookup(Dictionary<string, string> lookup)
            {
               this.lookup = lookup;
            }
            
            /// <summary>
            /// Returns the live dictionary, so changes made through it affect this lookup.
            /// </summary>
            public Dictionary<string, string> Lookup
            {
               get { return this.lookup; }
            }
            
            public void Add(string keyName, string lookupName)
            {
               // Replaces any existing short name for the key; unlike AddAuto it does not check
               // whether another key already uses the same short name.
               this.lookup[keyName] = lookupName;
            }
            
            /// <summary>
            /// Gives a new key the lowest unused lowercase hex counter value. For example, holding
            /// only the "$type" entry, AddAuto("Name") gets "0" and AddAuto("Value") gets "1", and
            /// the eleventh name gets "a"; if "1" was already a value from a loaded dictionary, the
            /// next name skips to "2". A key already present keeps its short name.
            /// </summary>
            public void AddAuto(string keyName)
            {
               if(this.lookup.ContainsKey(keyName) == false)
               {
                  while(lookup.ContainsValue(nextBuildValue.ToString("x", CultureInfo.InvariantCulture)))
                  {
                     nextBuildValue++;
                  }
                  lookup.Add (keyName, nextBuildValue.ToString("x", CultureInfo.InvariantCulture));
                  nextBuildValue++;
               }
            }
               
            public bool TryGetLookupName(string keyName, out string lookupName)
            {
               return this.lookup.TryGetValue(keyName, out lookupName);
            }
            
            public bool TryGetKeyName(string lookupName, out string keyName)
            {
               // Searches the values linearly and returns the first key that matches; if two keys
               // share a short name, which one is found depends on dictionary enumeration order.
               // An empty or absent key counts as not found.
               keyName = this.lookup.Keys.FirstOrDefault(k => this.lookup[k] == lookupName);
               return string.IsNullOrEmpty(keyName) == false;
            }
            
            
            /// <summary>
            /// Uses JsonConvert's defaults rather than GetSettings, so the dictionary is stored as
            /// a plain JSON object of name pairs that FromJson reads back.
            /// </summary>
            public string ToJson()
            {
               return Newtonsoft.Json.JsonConvert.SerializeObject(this.lookup);
            }
            
            public static PropertyNameLookup FromJson(string json)
            {
               // The deserialized dictionary becomes the backing store of the new lookup directly.
               return new PropertyNameLookup(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
            }
         }
		}
	}
}
