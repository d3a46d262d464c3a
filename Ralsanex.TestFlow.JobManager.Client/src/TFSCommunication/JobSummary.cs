namespace Ralsanex.TestFlow.TFSCommunication
{
    /// <summary>
    /// A job as the TestFlow server lists it.
    /// </summary>
    public class JobSummary
    {
        public string jobId { get; set; }

        public string category { get; set; }

        public string job { get; set; }

        public string operatorA { get; set; }

        public string operatorB { get; set; }

        public long jobOffset { get; set; }

        public long testOffset { get; set; }
    }

    /// <summary>
    /// Which unassigned jobs the server list holds besides those of the user.
    /// </summary>
    public class JobListFilterOptions
    {
        public bool ShowUnassignedOperatorA { get; set; }

        public bool ShowUnassignedOperatorB { get; set; }

        public string CurrentUserId { get; set; }
    }

    /// <summary>
    /// Where the TestFlow server is.
    /// </summary>
    public interface ITFSCommunicationOptions
    {
        string TFSServerAddress { get; }
    }
}
