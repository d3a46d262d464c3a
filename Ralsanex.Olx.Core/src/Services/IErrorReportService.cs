/*
 * Saves error messages and bad measurements, each with its own empty check and list getter. It
 * also removes reports under a given path, with a removeAllReports switch, and counts the files
 * available to send.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Services
{
    public interface IErrorReportService
    {
        void SaveErrorMessage(string errorMessage);

        void SaveBadMeasurement(IOlxStorage olxStorage, OlmMeasurement olmMeasurement);

        bool ErrorFolderEmpty();

        bool BadMeasurementFolderEmpty();

        List<ErrorReport> GetAllErrorReports();

        List<BadMeasurement> GetAllBadMeasurements();

        void RemoveOldReports(string path, bool removeAllReports);

        int NbAvailableFilesToSend();
    }
}
