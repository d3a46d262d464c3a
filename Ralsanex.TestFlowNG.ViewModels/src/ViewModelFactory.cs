/*
 * Creates view models by resolving them through the inversion-of-control kernel held by the
 * Factory base class.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Login;

namespace Ralsanex.TestFlowNG.ViewModels
{
    /// <summary>
    /// Adds no members of its own; all creation behavior comes from Factory.
    /// </summary>
    public class ViewModelFactory : Factory
    {
        /// <summary>
        /// The kernel is passed straight to the base constructor.
        /// </summary>
        public ViewModelFactory(IIoc kernel)
            : base(kernel)
        {
        }
    }
}
