/*
 * Checks how the OPM core handles meter results. Raw byte buffers, as a download leaves them, are
 * decoded into OpmMeasurement objects, written to result files by OpmStorage and read back, and
 * device messages are encoded and decoded. xUnit builds a new class instance for each test, so
 * each test writes into its own Guid-named temporary folder, which the constructor creates and
 * Dispose deletes with its contents. ResultJson is the sample result the tests share, and
 * ReceivedBuffer pads it with zero bytes before it is decoded.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Ralsanex.Kernos;
using Ralsanex.Opm.Core;
using Xunit;

namespace TestFlowMobile.Tests.Opm
{
    public class OpmCoreTests : IDisposable
    {
        /// <summary>
        /// The sample holds one Loss measurement with two readings: a Live reading that passes and
        /// a Min reading, flagged Underrange, that fails. This lets the tests see how each kind and
        /// status comes back. The overwrite test swaps its Id 42 for 43.
        /// </summary>
        private const string ResultJson =
            "{\"Schema\":\"OPM-R-2.0\",\"Id\":\"42\",\"DateTime\":\"2024-05-01T10:00:00Z\"," +
            "\"Unit\":{\"ModelName\":\"PX1\",\"SerialNumber\":\"000123\",\"LastCalibrationDate\":\"2024-01-01T00:00:00\"}," +
            "\"Status\":\"Pass\",\"Measurements\":[{\"Name\":\"M1\",\"Type\":\"Loss\"," +
            "\"Wavelength\":{\"Value\":1.31E-06,\"Formatted\":{\"Length\":\"1310 nm\"}}," +
            "\"Readings\":[{\"Kind\":\"Live\",\"Validity\":\"Valid\",\"Value\":-3.2,\"Formatted\":{\"Log\":\"-3.20 dB\"},\"Status\":\"Pass\"}," +
            "{\"Kind\":\"Min\",\"Validity\":\"Underrange\",\"Value\":-60,\"Formatted\":{\"Log\":\"-60.00 dB\"},\"Status\":\"Fail\"}]}]}";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "opm-core-tests-" + Guid.NewGuid().ToString("N"));

        public OpmCoreTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns the UTF-8 bytes of json followed by eight zero bytes, so a 10-byte json gives an
        /// 18-byte buffer. Every decode in these tests goes through such a tail except the
        /// truncated and null cases.
        /// </summary>
        private static byte[] ReceivedBuffer(string json)
        {
            // The reassembly buffer of a download is as long as announced, so it may end with NULs.
            return Encoding.UTF8.GetBytes(json).Concat(new byte[8]).ToArray();
        }

        [Fact]
        public void DownloadedResultIsDecodedCachedAndLoadedBack()
        {
            // The padded buffer is decoded straight into a measurement, as a download hands it
            // over.
            var downloaded = ReceivedBuffer(ResultJson).FromByteArrayToObject<OpmMeasurement>();
            var path = Path.Combine(folder, "42.opm");

            // Saving and loading use separate OpmStorage instances, so the result is read back by
            // its path.
            new OpmStorage().SaveOpmMeasurement(downloaded, path);
            var loaded = new OpmStorage().LoadOpmMeasurement(path);

            Assert.Equal("42", loaded.Id);
            // The string status "Pass" comes back as TestVerdict.Pass. The serial keeps its
            // leading zeros, so it must stay text.
            Assert.Equal(TestVerdict.Pass, loaded.Status);
            Assert.Equal("000123", loaded.Unit.SerialNumber);
            var measurement = Assert.Single(loaded.Measurements);
            Assert.Equal(MeasurementType.Loss, measurement.Type);
            // A Live reading is stored without a kind; Min keeps its kind.
            Assert.Null(measurement.Readings[0].Kind);
            Assert.Equal(ReadingKind.Min, measurement.Readings[1].Kind);
            // The formatted text is kept as given, not rebuilt from the value -60.
            Assert.Equal("-60.00 dB", measurement.Readings[1].Formatted.Log);
            Assert.Equal(TestVerdict.Fail, measurement.Readings[1].Status);
        }

        [Fact]
        public void SaveRefusesAnExistingFileUnlessOverwriteIsAsked()
        {
            var storage = new OpmStorage();
            var first = ReceivedBuffer(ResultJson).FromByteArrayToObject<OpmMeasurement>();
            // The second result differs only in its Id, 43 instead of 42, so the Id found in the
            // file shows which save won.
            var second = ReceivedBuffer(ResultJson.Replace("\"Id\":\"42\"", "\"Id\":\"43\"")).FromByteArrayToObject<OpmMeasurement>();
            var path = Path.Combine(folder, "r.opm");
            storage.SaveOpmMeasurement(first, path);

            // Without the overwrite flag, saving onto an existing path throws IOException and the
            // first result stays, as reloading Id 42 shows.
            Assert.Throws<IOException>(() => storage.SaveOpmMeasurement(second, path));
            Assert.Equal("42", storage.LoadOpmMeasurement(path).Id);

            // With overwrite set, the file takes the second result, and no file named path plus
            // ".tmp" may remain beside it.
            storage.SaveOpmMeasurement(second, path, true);
            Assert.Equal("43", storage.LoadOpmMeasurement(path).Id);
            Assert.False(File.Exists(path + ".tmp"));
        }

        [Fact]
        public void CustomFieldsKeepTheirLevelThroughTheResultFile()
        {
            var storage = new OpmStorage();
            var measurement = storage.LoadOpmMeasurementFromJson(ResultJson);
            // The loaded sample gets metadata it did not have: one custom field at Level 1.
            measurement.TestMetadata = new TestMetadata
            {
                CustomFields = new CustomIDCollection { new CustomID("Location A", "CO") { Level = 1 } }
            };
            var path = Path.Combine(folder, "ids.opm");

            storage.SaveOpmMeasurement(measurement, path);
            var field = Assert.Single(storage.LoadOpmMeasurement(path).TestMetadata.CustomFields);

            // Name, value and level are compared as one tuple, so a level lost between save and
            // load fails the test.
            Assert.Equal(("Location A", "CO", 1), (field.Name, field.Value, field.Level));
        }

        [Fact]
        public void AMeasurementIsLoadedFromItsJson()
        {
            var loaded = new OpmStorage().LoadOpmMeasurementFromJson(ResultJson);

            Assert.Equal("42", loaded.Id);
            Assert.Equal(MeasurementType.Loss, Assert.Single(loaded.Measurements).Type);
        }

        [Fact]
        public void LoadRejectsFilesThatAreNotOpmArchives()
        {
            // There are two kinds of bad input: plain text that is not a zip at all, and a real
            // zip whose only entry is an empty Other.json.
            var notZip = Path.Combine(folder, "text.opm");
            File.WriteAllText(notZip, "not a zip archive");
            var otherZip = Path.Combine(folder, "other.opm");
            using (var archive = ZipFile.Open(otherZip, ZipArchiveMode.Create))
            {
                archive.CreateEntry("Other.json");
            }

            var storage = new OpmStorage();
            // Both are reported as InvalidDataFormatException, whether the archive cannot be
            // opened or lacks the expected entry.
            Assert.Throws<InvalidDataFormatException>(() => storage.LoadOpmMeasurement(notZip));
            Assert.Throws<InvalidDataFormatException>(() => storage.LoadOpmMeasurement(otherZip));
        }

        [Fact]
        public void DeviceMessagesAreEncodedAndBadPayloadsGiveNothing()
        {
            var request = new[] { "1", "2" }.EncodeToByteArray();
            var ids = ReceivedBuffer("{\"Results\":[\"7\",\"8\"]}").FromByteArrayToObject<ResultIdListResponseModel>();

            // The request is compared as ASCII text, so the id array must come out as compact JSON
            // wrapped in a SupportedTests object.
            Assert.Equal("{\"SupportedTests\":[\"1\",\"2\"]}", Encoding.ASCII.GetString(request));
            Assert.Equal(new[] { "7", "8" }, ids.Results);
            // A truncated JSON and a null buffer both give null rather than an exception.
            Assert.Null(Encoding.UTF8.GetBytes("{\"Results\":[").FromByteArrayToObject<ResultIdListResponseModel>());
            Assert.Null(((byte[])null).FromByteArrayToObject<SummaryResponseModel>());
        }
    }
}
