namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Moves the test extension to the next test of the same category.
    /// </summary>
    public class GoToNextTestCommand : GoToTestCommand
    {
        public GoToNextTestCommand(ApplicationStates appStates) : base(appStates, 1)
        {
        }
    }
}
