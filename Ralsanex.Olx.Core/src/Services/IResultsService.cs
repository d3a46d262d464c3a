/*
 * Tracks the current result as a MeasureCore, steps to previous and next stored results, and takes
 * acquisition output through UpdateCurrentResultAsync and UpdateCurrentResultProgress. Other
 * members load files into the database, save the current result, encode measures to byte arrays or
 * JSON by record id or result id, and delete measures. PropertyChanged lets views follow the
 * availability flags and the current result.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IResultsService : INotifyPropertyChanged
    {
        MeasureCore CurrentResult { get; set; }

        MeasureCore CurrentResultProgress
        {
            get;
        }

        bool PreviousResultAvailable { get; }

        bool NextResultAvailable { get; }

        void SelectPreviousResult();

        void SelectNextResult();

        void PrepareNext();

        bool UserCancellation { get; }

        /// <summary>
        /// Update the CurrentResult by the completed result
        /// Write the result in the database without overwriting the old record
        /// </summary>
        Task UpdateCurrentResultAsync(OlmMeasurement measure, bool completed, OlmMeasurement debugMeasurement, AcquisitionProgress acquisitionProgress);

        void UpdateCurrentResultProgress(AcquisitionProgress acquisitionProgress);

        Task<string> GetMeasureJsonAsync(int id);

        /// <summary>
        /// clearSplitterLoss defaults to false; GetUnsyncMeasureEncodedJsonAsync takes the same
        /// flag but is keyed by a string resultId.
        /// </summary>
        Task<byte[]> GetMeasureEncodedJsonAsync(int id, bool clearSplitterLoss = false);

        Task<byte[]> GetUnsyncMeasureEncodedJsonAsync(string resultId, bool clearSplitterLoss = false);

        Task<byte[]> GetMeasureEncodedJsonLookupAsync();

        Task<Dictionary<string, string>> GetEncodedJsonLookupDictionnaryAsync();

        Task OpenFileAndSetCurrentResultAsync(ITestRecord testRecord);

        Task OpenFileAndPushItInDbAsync(string filename, string prefixMeasureName, bool setAsCurrent);

        Task SelectSpecificResultAsync(int recordId);

        Task SaveCurrentResultInFileAndAddItInDbsAsync(bool incrementFileName);

        Task ChangeCurrentElementTypeAsync(LinkElementType linkElementType);

        void CancelAutoGoToNext();

        bool IsAutoGoToNextShooted { get; }

        Task DeleteAllMeasures();

        /// <summary>
        /// Takes an array of ids, so several measures can be passed in one call; logType defaults
        /// to null.
        /// </summary>
        Task DeleteMeasure(int[] id, System.Type logType = null);

        Task SaveOtdrSelfTestReportAsync(byte[] data);

        byte[] EncodeToBytes(object obj);
        
        void OpenMultipleFile(string path = null);
    }
}
