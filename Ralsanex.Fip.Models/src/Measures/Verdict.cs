namespace Ralsanex.Fip.Models.Measures
{
    public enum Verdict
    {
        NoVerdict,
        Pass,
        Fail,
        Inconclusive
    }

    public enum FipMeasureState
    {
        None,
        Captured,
        Analysed
    }

    public interface IAlnerixMeasure
    {
        Verdict Verdict { get; }
    }

    /// <summary>
    /// The connector of a measure: its test configuration, when one is selected.
    /// </summary>
    public class MeasureConnector
    {
        public Fip.ITestConfig TestConfig { get; set; }
    }

    public interface IMeasureInfo
    {
        MeasureConnector Connector { get; }

        FipMeasureState MeasureState { get; }
    }
}
