/*
 * Platform application details: identifiers, version strings, formatting of dates and times in the
 * device's style, and exit.
 */
using System;

namespace Ralsanex.TestFlowNG.ViewModels.Services
{
    public interface IApplication
    {
        string UniqueId { get; }

        string AppVersion { get; }

        string BuildVersion { get; }

        string ConvertToDeviceShortDateFormat(DateTime inputDateTime);

        string ConvertToDeviceTimeFormat(DateTime inputDateTime);

        void Exit();
    }
}
