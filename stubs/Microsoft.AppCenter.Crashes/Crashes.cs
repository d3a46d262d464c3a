// Stand-in for Microsoft.AppCenter.Crashes: there is no crash-report service to send to, so a
// tracked error is written to the log (standard error and the debug output).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string extra = properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            string report = $"[Crashes] error {exception?.GetType().FullName}: {exception?.Message}{extra}";
            Console.Error.WriteLine(report);
            Debug.WriteLine(report + Environment.NewLine + exception);
        }
    }
}
