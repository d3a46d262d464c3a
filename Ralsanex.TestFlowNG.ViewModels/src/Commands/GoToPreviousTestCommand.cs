namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Moves the test extension to the previous test of the same category.
    /// </summary>
    public class GoToPreviousTestCommand : GoToTestCommand
    {
        public GoToPreviousTestCommand(ApplicationStates appStates) : base(appStates, -1)
        {
        }
    }
}
