/*
 * Abstract BaseViewModel whose subclasses must supply the strings PropertyName, PropertyIsChecked
 * and PropertyIsEnabled.
 */
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public abstract class SelectableViewModel : BaseViewModel
    {
        public abstract string PropertyName { get; }
        public abstract string PropertyIsChecked { get; }
        public abstract string PropertyIsEnabled { get; }
    }
}
