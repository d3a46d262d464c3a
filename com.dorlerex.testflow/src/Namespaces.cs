// Namespaces the files import that hold no type of their own.
namespace Ralsanex.TestFlowNGMobile.App.Navigation
{
}

namespace Ralsanex.TestFlowNGMobile.App.Definitions
{
}

namespace Ralsanex.TestFlowNGMobile.App.ViewModels.Common
{
}

namespace Ralsanex.TestFlowNGMobile.App.Views.Components.Helpers
{
}

namespace Ralsanex.TestFlowNGMobile.App.Tools
{
}

namespace Ralsanex.TestFlowNGMobile.App.Resources
{
}

namespace Ralsanex.TestFlowNG.ViewModels.Dashboard
{
}

namespace Ralsanex.TestFlowNG.ViewModels.Definitions.Dialog
{
}
