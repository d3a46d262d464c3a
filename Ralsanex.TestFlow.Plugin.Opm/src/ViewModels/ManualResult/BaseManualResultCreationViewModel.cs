/*
 * Tracks which manual-result step is shown and raises change notification when it moves. The
 * inherited Cancel command sets the step to None, ResetModalView sets it to ManualResult, and the
 * Next command leaves it unchanged.
 */
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    public sealed class BaseManualResultCreationViewModel : BaseManualResultViewModel
    {
        /// <summary>
        /// Change notification for the step is raised under this string, which equals the
        /// property's name.
        /// </summary>
        internal const string PROPERTY_CURRENT_MODAL_PAGE = "CurrentManualResultView";

        private ManualResultSteps currentManualResultView;
        internal ManualResultSteps CurrentManualResultView
        {
            get => currentManualResultView;
            set => ChangeProperty(value, ref currentManualResultView, PROPERTY_CURRENT_MODAL_PAGE);
        }


        public BaseManualResultCreationViewModel(IMessageHub messageHub) : base(messageHub)
        {
        }

        protected override void Cancel()
        {
            CurrentManualResultView = ManualResultSteps.None;
        }

        protected override void Next()
        {
        }

        internal void ResetModalView()
        {
            CurrentManualResultView = ManualResultSteps.ManualResult;
        }
    }
}
