// Namespaces of the job manager library that the application imports without using a type of them
// (003 LocationReceiver imports JobManager.Generic; 019/020/003 import the Utility ones).
namespace Ralsanex.TestFlow.Utility
{
    internal static class NamespaceMarker { }
}

namespace Ralsanex.TestFlow.Utility.Domain
{
    internal static class NamespaceMarker { }
}

namespace Ralsanex.TestFlow.Utility.Logging
{
    internal static class NamespaceMarker { }
}

namespace Ralsanex.TestFlow.Utility.ExceptionTools
{
    internal static class NamespaceMarker { }
}

namespace Ralsanex.TestFlow.Utility.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Ralsanex.TestFlow.JobManager.Generic
{
    internal static class NamespaceMarker { }
}
