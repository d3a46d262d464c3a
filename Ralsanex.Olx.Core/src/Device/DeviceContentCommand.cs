/*
 * Models a command as a URL, an HTTP verb, an optional string or byte payload and string
 * parameters, all serialized through a data contract. Command classifies it by first choosing a
 * branch from the verb and then matching a case-insensitive prefix of the URL against the Url
 * constants. The id properties read the text inside the first pair of parentheses in the URL
 * through ExtractIdUrl, but only when Command is the kind that carries that id. Every derived
 * property is recomputed on each read from the url and verb fields, so setting Url or Verb changes
 * all of them at once.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ralsanex.Olx.Core.Device
{
    /// <summary>
    /// Represents a command from OLX to the OX1.
    /// HTTP verbs GET, POST and PUT are used to designate a command for requesting a measurement, sending
    /// a measurement certificate or marking a measurement as synced respectivually.
    /// </summary>
    [DataContract(Name = "OlxDeviceContentCommand")]
    public class DeviceContentCommand
    {

        #region constants

        /// <summary>
        /// URL prefixes matched case-insensitively by Command; a URL only has to start with one, so
        /// trailing text such as an id in parentheses is allowed.
        /// </summary>
        public const string UrlBinaryMeasurement = "BinaryMeasurement";
        public const string UrlDeviceConnectInfo = "DeviceConnectInfo";
        public const string UrlBinaryTestRecordMeasurement = "BinaryTestRecordMeasurement";
        /// <summary>
        /// Composite format templates whose {0} is filled with an id, e.g.
        /// string.Format(UrlSyncedMeasurementFormat, id) gives SyncedMeasurement(id), which
        /// ExtractIdUrl later reads back.
        /// </summary>
        public const string UrlBinaryTestRecordMeasurementFormat = "BinaryTestRecordMeasurement({0})";
        public const string UrlJobUnsyncTestRecords = "JobUnsyncTestRecords";
        public const string UrlJobUnsyncTestRecordsFormat = "JobUnsyncTestRecords({0})";
        public const string UrlUnsyncMeasurement = "UnsyncMeasurement";
        public const string UrlUnsyncMeasurementFormat = "UnsyncMeasurement({0})";
        public const string UrlBinaryUnsyncMeasurement = "BinaryUnsyncMeasurement";
        public const string UrlBinaryUnsyncMeasurementFormat = "BinaryUnsyncMeasurement({0})";
        public const string UrlCertificate = "Certifcate";
        public const string UrlSyncedMeasurement = "SyncedMeasurement";
        public const string UrlSyncedMeasurementFormat = "SyncedMeasurement({0})";
        #endregion constants

        #region fields

        /// <summary>
        /// Backing fields for the data members named 1 to 5; EmitDefaultValue false leaves any null
        /// field out of the serialized form, and renaming those members changes that form.
        /// </summary>
        private string url;
        private string verb;
        private string stringPayload;
        private byte[] bytesPayload;
        private string[] parameters;
        #endregion fields

        #region constructors

        /// <summary>
        /// Empty constructor needed for serialization.
        /// </summary>
        public DeviceContentCommand()
        {
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The OLX URL.
        /// </value>
        [DataMember(IsRequired = false, Name = "1", EmitDefaultValue = false)]
        public string Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        /// <summary>
        /// Gets or sets the HTTP verb.
        /// </summary>
        /// <value>
        /// The HTTP verb.
        /// </value>
        [DataMember(IsRequired = false, Name = "2", EmitDefaultValue = false)]
        public string Verb
        {
            get { return this.verb; }
            set { this.verb = value; }
        }

        /// <summary>
        /// Gets or sets the string payload.
        /// </summary>
        /// <value>
        /// The string payload of the HTTP content.
        /// </value>
        [DataMember(IsRequired = false, Name = "3", EmitDefaultValue = false)]
        public string StringPayload
        {
            get { return this.stringPayload; }
            set { this.stringPayload = value; }
        }

        /// <summary>
        /// Gets or sets bytes payload.
        /// </summary>
        /// <value>
        /// The bytes payload of the HTTP content.
        /// </value>
        [DataMember(IsRequired = false, Name = "4", EmitDefaultValue = false)]
        public byte[] BytesPayload
        {
            get { return this.bytesPayload; }
            set { this.bytesPayload = value; }
        }
        /// <summary>
        /// Gets or sets the parameters of the received command.
        /// </summary>
        /// <value>
        /// The received parameters.
        /// </value>
        [DataMember(IsRequired = false, Name = "5", EmitDefaultValue = false)]
        public string[] Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }
        #endregion properties

        /// <summary>
        /// Command Code.
        /// </summary>
        public enum CommandCode
        {

            /// <summary>
            /// Unknown is the value Command returns whenever no verb and prefix pair matches.
            /// </summary>
            Unknown,
            GetBinaryMeasurement,
            GetDeviceConnectInfo,
            GetBinaryTestRecordMeasurement,
            GetUnsyncTestRecords,
            GetUnsyncMeasurement,
            GetBinaryUnsyncMeasurement,
            PostCertificate,
            PutSyncedMeasurement
        }
        /// <summary>
        /// Gets the command code.
        /// </summary>
        public CommandCode Command
        {

            // The verb picks one branch, and only that branch's URL prefixes are tested.
            get
            {

                if (!string.IsNullOrEmpty(this.url))
                {

                    // GetRequest is also true for a null or empty verb, so such a command is only
                    // tested against GET prefixes and never reaches the POST or PUT branches.
                    if (this.GetRequest)
                    {
                        // Example: verb get with url binarymeasurement(…) matches here ignoring
                        // case and gives GetBinaryMeasurement; no GET prefix is a prefix of
                        // another, so the order of these tests does not change the result.
                        if (this.url.StartsWith(UrlBinaryMeasurement, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetBinaryMeasurement;
                        }
                        else if (this.url.StartsWith(UrlBinaryTestRecordMeasurement, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetBinaryTestRecordMeasurement;
                        }
                        else if (this.url.StartsWith(UrlDeviceConnectInfo, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetDeviceConnectInfo;
                        }
                        else if (this.url.StartsWith(UrlJobUnsyncTestRecords, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetUnsyncTestRecords;
                        }
                        else if (this.url.StartsWith(UrlUnsyncMeasurement, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetUnsyncMeasurement;
                        }
                        else if (this.url.StartsWith(UrlBinaryUnsyncMeasurement, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.GetBinaryUnsyncMeasurement;
                        }
                    }
                    else if (this.PostRequest)
                    {

                        if (this.url.StartsWith(UrlCertificate, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.PostCertificate;
                        }
                    }
                    else if (this.PutRequest)
                    {

                        if (this.url.StartsWith(UrlSyncedMeasurement, StringComparison.OrdinalIgnoreCase))
                        {

                            return CommandCode.PutSyncedMeasurement;
                        }
                    }
                }

                // Reached for an empty URL, a verb that is none of GET, POST or PUT, or a URL that
                // fits no prefix in its verb's branch.
                return CommandCode.Unknown;
            }
        }

        public bool GetRequest
        {

            get
            {

                // Each of the three verb tests counts a missing verb as a match, so all three are
                // true when Verb is null or empty.
                if (string.IsNullOrEmpty(this.verb) || string.Equals("GET", this.verb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        public bool PostRequest
        {

            get
            {

                if (string.IsNullOrEmpty(this.verb) || string.Equals("POST", this.verb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        public bool PutRequest
        {

            get
            {

                if (string.IsNullOrEmpty(this.verb) || string.Equals("PUT", this.verb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        public Guid MeasurementResultId
        {

            get
            {

                // Only a GetBinaryMeasurement command carries this id; any other command, a URL
                // with no parenthesized part, or text that is not a GUID gives Guid.Empty.
                if (this.Command == CommandCode.GetBinaryMeasurement)
                {

                    string id = ExtractIdUrl(this.url);
                    Guid g;

                    if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out g))
                    {
                        return g;
                    }
                }

                return Guid.Empty;
            }
        }

        public int? TestRecordId
        {

            get
            {

                if (this.Command == CommandCode.GetBinaryTestRecordMeasurement)
                {

                    string id = ExtractIdUrl(this.url);
                    int recordId;

                    // Parsed with invariant culture and integer style, so
                    // BinaryTestRecordMeasurement(42) gives 42, (-7) gives -7, and (4x) or a value
                    // beyond int range gives null.
                    if (!string.IsNullOrEmpty(id) && int.TryParse(id, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out recordId))
                    {
                        return recordId;
                    }
                }

                return null;
            }
        }

        public Guid JobId
        {
            get
            {
                if (this.Command == CommandCode.GetUnsyncTestRecords)
                {

                    string id = ExtractIdUrl(this.url);
                    Guid g;

                    if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out g))
                    {
                        return g;
                    }
                }

                return Guid.Empty;
            }
        }

        public Guid ResultId
        {
            get
            {

                // Three commands share this id: GetUnsyncMeasurement, GetBinaryUnsyncMeasurement
                // and PutSyncedMeasurement; JobId handles GetUnsyncTestRecords in the same way.
                if (this.Command == CommandCode.GetUnsyncMeasurement || this.Command == CommandCode.GetBinaryUnsyncMeasurement || this.Command == CommandCode.PutSyncedMeasurement)
                {

                    string id = ExtractIdUrl(this.url);
                    Guid g;

                    if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out g))
                    {
                        return g;
                    }
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the text between the first opening parenthesis and the next closing one, or an
        /// empty string when there is no such pair; callers reach it only after Command has
        /// matched, so url is non-empty.
        /// </summary>
        private static string ExtractIdUrl(string url)
        {

            // The capture [^)]* stops at the first closing parenthesis, so A(x)(y) yields x and
            // A() yields an empty string.
            string regularExpression = @"\(([^)]*)\)";
            GroupCollection groups = Regex.Match(url, regularExpression).Groups;

            if (groups.Count >= 2)
            {
                return groups[1].Value;
            }

            return string.Empty;
        }
    }
}
