/*
 * Routes UsePageAsMainView, MenuIcon and Enter to the current tool view; with no view, or on a
 * throw, they yield false, null and null.
 */
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.Threading.Tasks;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.SDK
{
 
    public class TestFlowToolViewProxy : TestFlowViewProxy<ITestFlowToolView>, ITestFlowToolView
    {
        #region Properties

        public bool UsePageAsMainView { get { return FunctionOnView(v => v.UsePageAsMainView); } }

       
        public Object MenuIcon { get { return FunctionOnView(v => v.MenuIcon); } }

        #endregion

        #region Methods

        public Task Enter(ITestFlowToolHandle handle)
        {
            // No default is passed here, so the result without a view is a null Task.
            return FunctionOnView(v => v.Enter(handle));
        }

        #endregion
    }
}
