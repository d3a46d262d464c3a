using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Models.Tests;

namespace Ralsanex.Fip.ViewModels.Services
{
    /// <summary>
    /// The result file of a test (.alnerix2): a JSON document with the identifiers, the verdict, the
    /// analysis result and the captured image.
    /// </summary>
    public static class MeasureFile
    {
        private class Content
        {
            public DateTime Date { get; set; }
            public Dictionary<string, string> Identifiers { get; set; }
            public Verdict Verdict { get; set; }
            public MeasureResult Result { get; set; }
            public string Image { get; set; }
        }

        public static void Save(FipTest test, string filePath)
        {
            var content = new Content
            {
                Date = DateTime.UtcNow,
                Identifiers = test.Identification?.Fields.ToDictionary(field => field.Name, field => field.Value),
                Verdict = test.Result,
                Result = test.MeasureResult,
                Image = string.IsNullOrEmpty(test.ImagePath) ? null : Convert.ToBase64String(File.ReadAllBytes(test.ImagePath))
            };

            File.WriteAllText(filePath, JsonSerializer.Serialize(content));
        }

        /// <summary>
        /// Reads a saved result into the test; its image is written beside the file so it can be
        /// displayed again.
        /// </summary>
        public static void Load(FipTest test, string filePath)
        {
            var content = JsonSerializer.Deserialize<Content>(File.ReadAllText(filePath));

            test.Result = content.Verdict;
            test.MeasureResult = content.Result;
            if (content.Image != null)
            {
                var imagePath = Path.ChangeExtension(filePath, ".png");
                File.WriteAllBytes(imagePath, Convert.FromBase64String(content.Image));
                test.ImagePath = imagePath;
            }

            test.SaveFilePath = filePath;
            test.SetState(FipTestState.FipResultsLoadedFromFile);
        }
    }
}
