/*
 * Abstract notifier base; subclasses supply two strings, PropertyName and PropertyIsChecked.
 */
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public abstract class SelectableViewModel : NotifierObject
    {
        public abstract string PropertyName { get; }
        public abstract string PropertyIsChecked { get; }
    }
}
