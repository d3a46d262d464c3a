using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Kernos.Optical;
using Ralsanex.Otdr.PowerValue;
using Ralsanex.Otdr.Threshold;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olm
{
    public enum CompletionStatus
    {
        Completed = 0,
        InProgress = 1
    }

    /// <summary>
    /// The results of the whole link on one wavelength (dB).
    /// </summary>
    public class LinkResult
    {
        public double Wavelength { get; set; }
        public double Loss { get; set; } = double.NaN;
        public ValueAccuracy LossAccuracy { get; set; }
        public double Orl { get; set; } = double.NaN;
        public ValueAccuracy OrlAccuracy { get; set; }
        public double CumulatedLoss { get; set; } = double.NaN;
        public ValueAccuracy CumulatedLossAccuracy { get; set; }
        /// <summary>The length (m) over which the cumulated loss is summed.</summary>
        public double CumulatedLossDistance { get; set; } = double.NaN;
        /// <summary>0..100, negative when the advisor gave none.</summary>
        public int LossAdvisorRating { get; set; } = -1;
        public int OrlAdvisorRating { get; set; } = -1;
    }

    public class LinkResultCollection : List<LinkResult>
    {
        /// <summary>The result with the highest loss.</summary>
        public LinkResult WorstLoss => this.Where(r => !double.IsNaN(r.Loss)).OrderByDescending(r => r.Loss).FirstOrDefault();

        /// <summary>The result with the lowest ORL (the most light sent back).</summary>
        public LinkResult WorstOrl => this.Where(r => !double.IsNaN(r.Orl)).OrderBy(r => r.Orl).FirstOrDefault();

        /// <summary>The result with the lowest loss rating.</summary>
        public LinkResult WorstLossAdvisorRating => this.OrderBy(r => r.LossAdvisorRating).FirstOrDefault();

        /// <summary>The result with the lowest ORL rating.</summary>
        public LinkResult WorstOrlAdvisorRating => this.OrderBy(r => r.OrlAdvisorRating).FirstOrDefault();
    }

    /// <summary>
    /// Descriptive data of a measurement.
    /// </summary>
    public class TestMetadata
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// One OLM (optical link mapper) measurement: the link elements found, the link results and the thresholds
    /// they were judged against. Distances in meters, losses in dB.
    /// </summary>
    public class OlmMeasurement
    {
        public DateTime DateTime { get; set; }
        /// <summary>The kinds of test this measurement is ("Fiber Ranger", "Link Mapper", "SplitterDetection"...).</summary>
        public List<string> MeasurementTypes { get; set; } = new List<string>();
        public CompletionStatus CompletionStatus { get; set; }
        public bool AdvisorMode { get; set; }
        /// <summary>0..100, negative when the advisor gave none.</summary>
        public int AdvisorRating { get; set; } = -1;
        public double LinkLength { get; set; } = double.NaN;
        public ValueAccuracy LinkLengthAccuracy { get; set; }
        public double LaunchFiberLength { get; set; }
        public double ReceiveFiberLength { get; set; }
        public bool CumulatedLossAllowShorterLink { get; set; }
        public double CumulatedLossDistance { get; set; }
        public string Comment { get; set; }
        public string OperatorA { get; set; }
        public TestMetadata TestMetadata { get; set; } = new TestMetadata();
        public JobInformation JobInformation { get; set; }
        public CustomIDCollection CustomIDList { get; set; }
        public Thresholds Thresholds { get; set; } = new Thresholds();
        public LinkElementCollection LinkElements { get; set; } = new LinkElementCollection();
        public LinkResultCollection LinkResults { get; set; } = new LinkResultCollection();
        public OpmResultCollection OpmResults { get; set; } = new OpmResultCollection();

        public bool IsMeasurementType(string measurementType)
        {
            return MeasurementTypes != null && MeasurementTypes.Any(t => string.Equals(t, measurementType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The rating as a percentage (0..100), or null when there is none.</summary>
        public static int? ConvertAdvisorRatingToPercent(int advisorRating)
        {
            if (advisorRating < 0)
            {
                return null;
            }
            return Math.Min(advisorRating, 100);
        }

        /// <summary>The rating as stars from 0 to 5 in half stars, or null when there is none.</summary>
        public static double? ConvertAdvisorRatingToFiveStarRating(int advisorRating)
        {
            var percent = ConvertAdvisorRatingToPercent(advisorRating);
            if (percent == null)
            {
                return null;
            }
            return Math.Round(percent.Value / 10.0, MidpointRounding.AwayFromZero) / 2.0;
        }
    }

    /// <summary>
    /// The content of an OLM file.
    /// </summary>
    public class OlmData
    {
        public OlmMeasurement Measurement { get; set; }
    }
}

namespace Ralsanex.Otdr.Threshold
{
    /// <summary>
    /// The thresholds a measurement is judged against: per OTDR wavelength, and per power meter wavelength.
    /// </summary>
    public class Thresholds
    {
        public List<BasicThreshold> Otdr { get; set; } = new List<BasicThreshold>();
        public BasicPMThresholdCollection Opm { get; set; } = new BasicPMThresholdCollection();
    }
}

namespace Ralsanex.Olm.Cidm
{
    /// <summary>
    /// Builds the brief of a measurement that goes with it to the result store.
    /// </summary>
    public static class OlxConverter
    {
        public static OpticalMeasurement ToOpticalMeasurement(OlmMeasurement olmMeasurement)
        {
            if (olmMeasurement == null)
            {
                return null;
            }
            return new OpticalMeasurement
            {
                Name = olmMeasurement.TestMetadata?.Name,
                DateTime = olmMeasurement.DateTime,
                LinkLength = olmMeasurement.LinkLength,
                ElementCount = olmMeasurement.LinkElements.Count(e => !e.Hidden),
                Results = olmMeasurement.LinkResults.Select(r => new OpticalMeasurement.WavelengthResult { Wavelength = r.Wavelength, Loss = r.Loss, Orl = r.Orl }).ToList()
            };
        }
    }

    /// <summary>
    /// The brief of a measurement: when, how long a link, how many elements, and the loss and ORL of each wavelength.
    /// </summary>
    public class OpticalMeasurement
    {
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
        public double LinkLength { get; set; }
        public int ElementCount { get; set; }
        public List<WavelengthResult> Results { get; set; }

        public class WavelengthResult
        {
            public double Wavelength { get; set; }
            public double Loss { get; set; }
            public double Orl { get; set; }
        }
    }
}
