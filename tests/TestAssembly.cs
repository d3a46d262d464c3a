// The parts keep process-wide state (TaskRunner.Current, Application.Current, the JobManager), so the test
// classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
