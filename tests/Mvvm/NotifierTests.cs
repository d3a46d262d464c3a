/*
 * Checks BaseViewModel change notification and DelegateCommand. ChangeProperty raises
 * PropertyChanged and runs its callback only when the value differs, and returns whether it did.
 * ChainProperty re-raises a source property's change on the target under another name until the
 * target is disposed. A command runs its action and raises CanExecuteChanged only when the state
 * really changes.
 */
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// Change notification of the view models and the can-execute state of the commands.
    /// </summary>
    public class NotifierTests
    {
        private class Model : BaseViewModel
        {
            private string _name;
            public int ChangedCallbacks;

            public string Name
            {
                get => _name;
                // The result of ChangeProperty is kept in Changed so the test can see whether an
                // assignment counted as a change, and the callback counts its own calls.
                set => Changed = ChangeProperty(nameof(Name), value, ref _name, v => ChangedCallbacks++);
            }

            public bool Changed;

            public void Chain(NotifierObject source, string sourceProperty, string targetProperty)
            {
                ChainProperty(source, sourceProperty, targetProperty);
            }
        }

        /// <summary>
        /// Returns a list that fills with property names as PropertyChanged fires.
        /// </summary>
        private static List<string> Record(NotifierObject source)
        {
            var names = new List<string>();
            source.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void ChangeNotifiesOnceAndNotForAnEqualValue()
        {
            var model = new Model();
            var names = Record(model);

            model.Name = "job";
            Assert.True(model.Changed);
            // Assigning an equal value returns false, raises nothing and skips the callback, so
            // only one name and one callback are recorded.
            model.Name = "job";
            Assert.False(model.Changed);

            Assert.Equal(new[] { nameof(Model.Name) }, names);
            Assert.Equal(1, model.ChangedCallbacks);
        }

        [Fact]
        public void ChainedPropertyFollowsTheSourceUntilDispose()
        {
            var source = new Model();
            var target = new Model();
            // "UserEmail" does not have to exist on Model; only the name raised on the target
            // matters.
            target.Chain(source, nameof(Model.Name), "UserEmail");
            var names = Record(target);

            source.Name = "a";
            target.Dispose();
            // After Dispose the chain is gone, so setting "b" records nothing.
            source.Name = "b";

            Assert.Equal(new[] { "UserEmail" }, names);
        }

        [Fact]
        public void CommandRunsItsActionAndReportsOnlyRealCanExecuteChanges()
        {
            int runs = 0, changes = 0;
            var command = new DelegateCommand(() => runs++);
            command.CanExecuteChanged += (s, e) => changes++;

            command.Execute(null);
            // Starting from the default state, true raises nothing, false raises once and the
            // repeated false raises nothing, which gives one change in total.
            command.ChangeCanExecute(true);
            command.ChangeCanExecute(false);
            command.ChangeCanExecute(false);

            Assert.Equal(1, runs);
            Assert.Equal(1, changes);
            Assert.False(command.CanExecute(null));
        }
    }
}
