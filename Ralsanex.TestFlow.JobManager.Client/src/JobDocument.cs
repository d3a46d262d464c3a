/*
 * Converts a job between its device model and the JSON document the server keeps. ToJson
 * serializes the job's collections through one camelCase serializer and drops elements flagged
 * deleted, both at the top level and inside each test. It then strips device-only fields at every
 * depth. FromJson reads such a document back and fills missing texts, ids and enums with defaults.
 * Summary builds the server's short description from the job's general properties, and
 * SynchroObjects flattens the job and its elements into one list of objects that carry a sync
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// A job as the TestFlow server stores it: one JSON document with the job's fields and every
    /// element that is not deleted. Sync states, history and session tokens stay on the device.
    /// </summary>
    internal static class JobDocument
    {
        /// <summary>
        /// These are field names as the camelCase resolver writes them. Strip removes them from
        /// every object in the document, nested ones included.
        /// </summary>
        private static readonly string[] DeviceOnlyFields = { "state", "isCopyForSync", "isDeleted", "iamToken", "serverSessionToken", "historyId", "isHistory" };

        /// <summary>
        /// Used both for writing and for reading. CamelCase names match the field names used
        /// elsewhere in this class, enums are written as names, nulls are kept as explicit JSON
        /// nulls, and EntityConverter only acts when reading.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(), new EntityConverter() },
            NullValueHandling = NullValueHandling.Include
        });

        /// <summary>
        /// The server's summary of the job: name, category and the user ids in the operator slots.
        /// </summary>
        public static JObject Summary(IJob job)
        {
            // Each slot is an empty string when the job has no live property with that display
            // name.
            return new JObject
            {
                ["category"] = job.JobCategory.ToString(),
                ["job"] = PropertyValue(job, Job.JobNamePropertyKey),
                ["operatorA"] = PropertyValue(job, "Operator A"),
                ["operatorB"] = PropertyValue(job, "Operator B")
            };
        }

        public static JObject ToJson(IJob job)
        {
            // Elements already leaves out deleted top-level elements, but each test is serialized
            // whole, so its deleted children are still in the document at this point.
            var document = new JObject
            {
                ["objectUniqueIdentifier"] = job.ObjectUniqueIdentifier,
                ["timeStamp"] = job.TimeStamp,
                ["creatorApp"] = job.CreatorApp,
                ["description"] = job.Description,
                ["author"] = Element(job.Author),
                ["creationDate"] = job.CreationDate,
                ["version"] = job.Version,
                ["jobStatus"] = job.JobStatus.ToString(),
                ["jobType"] = job.JobType.ToString(),
                ["jobCategory"] = job.JobCategory.ToString(),
                ["sourceJobObjectUniqueIdentifier"] = job.SourceJobObjectUniqueIdentifier,
                ["sourceJobName"] = job.SourceJobName,
                ["testExecutionOrder"] = job.TestExecutionOrder.ToString(),
                ["versionInCompatibleFields"] = job.VersionInCompatibleFields,
                ["generalProperties"] = Elements(job.GeneralProperties),
                ["assignees"] = Elements(job.Assignees),
                ["attachments"] = Elements(job.Attachments),
                ["configurationFiles"] = Elements(job.ConfigurationFiles),
                ["predefinedComments"] = Elements(job.PredefinedComments),
                ["comments"] = Elements(job.Comments),
                ["testCategories"] = Elements(job.TestCategories),
                ["testIdentifiers"] = Elements(job.TestIdentifiers),
                ["tests"] = Elements(job.Tests)
            };
            // Filters each test's child lists and clears a deleted comment. This must run before
            // Strip, which removes the isDeleted field these checks read.
            foreach (var test in document["tests"].OfType<JObject>())
            {
                // Rebuilds each child array with only the objects not flagged deleted.
                foreach (var part in new[] { "results", "configurationFiles", "attachmentFiles" })
                    test[part] = new JArray(test[part].OfType<JObject>().Where(e => !Deleted(e)));
                // A deleted comment becomes a JSON null instead of being removed, so the comment
                // field stays in the document.
                if (test["comment"] is JObject comment && Deleted(comment))
                    test["comment"] = null;
            }
            // Device-only fields are removed only after the deleted filtering above, because that
            // filtering depends on isDeleted.
            Strip(document);
            return document;
        }

        /// <summary>
        /// The job of a server document, every element in the synced state.
        /// </summary>
        public static Job FromJson(JObject document)
        {
            // objectUniqueIdentifier, timeStamp and creationDate are cast to non-nullable types,
            // so the document must carry them. Missing texts become empty strings, a missing
            // source job id becomes Guid.Empty, and the author is read only when it is a JSON
            // object.
            var job = new Job
            {
                ObjectUniqueIdentifier = (Guid)document["objectUniqueIdentifier"],
                TimeStamp = (DateTime)document["timeStamp"],
                CreatorApp = (string)document["creatorApp"] ?? string.Empty,
                Description = (string)document["description"] ?? string.Empty,
                Author = document["author"]?.Type == JTokenType.Object ? document["author"].ToObject<UserBasicInformation>(Serializer) : null,
                CreationDate = (DateTime)document["creationDate"],
                Version = (string)document["version"] ?? string.Empty,
                JobStatus = Parse<JobStatus>(document["jobStatus"]),
                JobType = Parse<JobType>(document["jobType"]),
                JobCategory = Parse<JobCategory>(document["jobCategory"]),
                SourceJobObjectUniqueIdentifier = (Guid?)document["sourceJobObjectUniqueIdentifier"] ?? Guid.Empty,
                SourceJobName = (string)document["sourceJobName"] ?? string.Empty,
                TestExecutionOrder = Parse<TestExecutionOrder>(document["testExecutionOrder"]),
                VersionInCompatibleFields = (string)document["versionInCompatibleFields"] ?? string.Empty,
                Assignees = List<Assignee, IAssignee>(document["assignees"]),
                Attachments = List<AttachmentFile, IAttachmentFile>(document["attachments"]),
                ConfigurationFiles = List<ConfigurationFile, IConfigurationFile>(document["configurationFiles"]),
                PredefinedComments = List<PredefinedComment, IPredefinedComment>(document["predefinedComments"]),
                Comments = List<UserComment, IUserComment>(document["comments"]),
                HasValidJob = true
            };
            // These four collections are filled through Merge after construction instead of being
            // assigned in the initializer. The testIdentifiers array goes into
            // MasterTestIdentifiers.
            job.GeneralProperties.Merge(List<GeneralProperty, IGeneralProperty>(document["generalProperties"]));
            job.TestCategories.Merge(List<TestCategory, ITestCategory>(document["testCategories"]));
            job.MasterTestIdentifiers.Merge(List<TestIdentifier, ITestIdentifier>(document["testIdentifiers"]));
            job.Tests.Merge(List<Test, ITest>(document["tests"]));
            return job;
        }

        /// <summary>
        /// Every element of the job with its sync state (the job itself first).
        /// </summary>
        public static IEnumerable<ISynchroObjectInternal> SynchroObjects(IJob job)
        {
            // The job comes first, then each collection in turn, and each test is followed
            // directly by its results, files and comment. Deleted elements are included here,
            // unlike in ToJson.
            var elements = new List<ISynchroObject> { job };
            elements.AddRange(job.GeneralProperties.Items);
            elements.AddRange(job.Assignees);
            elements.AddRange(job.Attachments);
            elements.AddRange(job.ConfigurationFiles);
            elements.AddRange(job.PredefinedComments);
            elements.AddRange(job.Comments);
            elements.AddRange(job.TestCategories.Items);
            elements.AddRange(job.TestIdentifiers);
            foreach (var test in job.Tests.Items)
            {
                elements.Add(test);
                elements.AddRange(test.Results);
                elements.AddRange(test.ConfigurationFiles);
                elements.AddRange(test.AttachmentFiles);
                elements.Add(test.Comment);
            }
            // OfType keeps only elements that implement ISynchroObjectInternal, which also drops a
            // null test comment.
            return elements.OfType<ISynchroObjectInternal>().ToList();
        }

        private static string PropertyValue(IJob job, string displayName)
        {
            // Takes the first non-deleted property whose display name matches exactly. A missing
            // property or a null value gives an empty string.
            return job.GeneralProperties.FirstOrDefault(p => p.DisplayName == displayName && !p.IsDeleted)?.Value ?? string.Empty;
        }

        private static JToken Element(object element)
        {
            // A null element becomes an explicit JSON null, so the field is written rather than
            // left out.
            return element == null ? JValue.CreateNull() : JToken.FromObject(element, Serializer);
        }

        private static JArray Elements<T>(IEnumerable<T> elements) where T : ISynchroObject
        {
            // A null collection gives an empty array, and null or deleted elements are skipped.
            return new JArray((elements ?? Enumerable.Empty<T>()).Where(e => e != null && !e.IsDeleted).Select(e => Element(e)));
        }

        private static bool Deleted(JObject element)
        {
            // Only a JSON boolean true counts. A missing field, or a string such as "true", reads
            // as not deleted.
            return element["isDeleted"]?.Type == JTokenType.Boolean && (bool)element["isDeleted"];
        }

        private static void Strip(JToken token)
        {
            if (token is JObject element)
            {
                // Fields are removed before recursing, so the property list being walked does not
                // change during the walk.
                foreach (var field in DeviceOnlyFields)
                    element.Remove(field);
                foreach (var property in element.Properties())
                    Strip(property.Value);
            }
            else if (token is JArray array)
            {
                foreach (var item in array)
                    Strip(item);
            }
        }

        private static TEnum Parse<TEnum>(JToken token) where TEnum : struct
        {
            // An absent token, an unknown name or a name in the wrong case falls back to
            // default(TEnum), the value 0.
            return Enum.TryParse((string)token, out TEnum value) ? value : default(TEnum);
        }

        private static List<TInterface> List<TClass, TInterface>(JToken token) where TClass : TInterface
        {
            // Anything but an array, a missing field included, gives an empty list. Each item is
            // read as the concrete class and returned as its interface.
            return (token as JArray ?? new JArray()).Select(e => (TInterface)e.ToObject<TClass>(Serializer)).ToList();
        }

        /// <summary>
        /// Reads the interface-typed members of the elements as the classes of the definitions.
        /// </summary>
        private class EntityConverter : JsonConverter
        {
            /// <summary>
            /// Maps each interface-typed member to the class created for it when reading. Only
            /// these exact types are handled.
            /// </summary>
            private static readonly Dictionary<Type, Type> Classes = new Dictionary<Type, Type>
            {
                { typeof(IUser), typeof(UserBasicInformation) },
                { typeof(ITenant), typeof(Tenant) },
                { typeof(IPredefinedValue), typeof(PredefinedValue) },
                { typeof(ICustomIdentifier), typeof(CustomIdentifier) },
                { typeof(IResultFile), typeof(ResultFile) },
                { typeof(ITestConfigurationFile), typeof(TestConfigurationFile) },
                { typeof(ITestAttachmentFile), typeof(TestAttachmentFile) },
                { typeof(ITestUserComment), typeof(TestUserComment) }
            };

            /// <summary>
            /// Writing is left to the serializer's default handling, so WriteJson is not called
            /// when serializing.
            /// </summary>
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return Classes.ContainsKey(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Deserializes as the mapped class, which is not itself a key of Classes, so this
                // converter does not pick it up again. A JSON null stays null.
                return reader.TokenType == JsonToken.Null ? null : serializer.Deserialize(reader, Classes[objectType]);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
