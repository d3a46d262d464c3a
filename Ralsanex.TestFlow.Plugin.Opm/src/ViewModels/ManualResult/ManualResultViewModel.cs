/*
 * Holds the manual result entry screen: a list of up to four rows, each with a wavelength, a
 * value, a verdict and, for Loss, a reference value. Commands add or remove rows, or switch
 * BaseManualResultCreationViewModel.CurrentManualResultView to the type, wavelength or verdict
 * step, storing the tapped row in SelectedResult for those steps. Next validates every row,
 * normalises the numbers, asks before overwriting a completed test, and saves through
 * ITestFlowResultService. After a save, the wavelengths and references are remembered so that rows
 * created later are prefilled by index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult;
using Ralsanex.TestFlowMobile.SDK;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult
{
    public sealed class ManualResultViewModel : BaseManualResultViewModel
    {
        /// <summary>
        /// Pattern for partly typed values: an optional &gt; or &lt;, an optional minus, any
        /// digits, then an optional comma or dot with up to two decimals. So "", "&gt;" and "-12,"
        /// all match.
        /// </summary>
        internal const string TEXT_CHANGED_VALUE_VALIDATION = @"^[><]?[\-]?\d*([\,\.]\d{0,2})?$";
        /// <summary>
        /// Same shape, but at least one digit is required before the separator. So "12,5" and
        /// "&gt;-3" match, while "-" and ",5" do not.
        /// </summary>
        internal const string FINAL_VALUE_VALIDATION = @"^[><]?[\-]?\d+([\,\.]\d{0,2})?$";
        internal const string TEXT_CHANGED_REFERENCE_VALIDATION = @"^[\-]?\d*([\,\.]\d{0,2})?$";
        internal const string FINAL_REFERENCE_VALIDATION = @"^[\-]?\d+([\,\.]\d{0,2})?$";
        /// <summary>
        /// Matches values made only of zeros, such as "0", "-00" or "&gt;0,00". CheckValidValues
        /// accepts these only when HandleZeros reduces them to "0".
        /// </summary>
        internal const string ONLY_ZERO_VALIDATION = @"^[><]?[\-]?[0]+([\,\.][0]{0,2})?$";

        private readonly Ralsanex.TestFlow.Plugin.Opm.Navigation.ApplicationStates appStates;
        private readonly BaseManualResultCreationViewModel baseManualResultCreationViewModel;
        private readonly ITestFlowResultService testFlowResultService;

        private ObservableCollection<Model.ManualResult> manualResultModelCollection;
        private MeasurementType resultType;
        /// <summary>
        /// Set when a row is removed and cleared by Cancel. While it is set, PopulateCollection
        /// does not prefill new rows.
        /// </summary>
        private bool isAnyValueRemoved;
        /// <summary>
        /// The wavelengths and references of the rows saved last, in row order. They are set only
        /// after a successful save.
        /// </summary>
        private string[] LastSelectedWavelengths
        {
            get;
            set;
        }

        private string[] LastSelectedReferences
        {
            get;
            set;
        }

        public ICommand AddNewResultCommand { get; }
        public ICommand TypeViewCommand { get; }
        public ICommand WaveLengthViewCommand { get; }
        public ICommand VerdictViewCommand { get; }
        public ICommand RemoveResultCommand { get; }

        public string WavelengthTitle { get { return Resources.Resources.ManualResultWavelength; } }
        public string VerdictTitle { get { return Resources.Resources.ManualResultVerdict; } }
        public string PowerTitle { get { return Resources.Resources.Power; } }
        public string LossTitle { get { return Resources.Resources.Loss; } }
        public string ReferenceTitle { get { return Resources.Resources.ManualResultReference; } }
        /// <summary>
        /// Power values are shown in dBm, and every other type, such as Loss, in dB.
        /// </summary>
        public string Unit
        {
            get
            {
                if (ResultType != MeasurementType.Power)
                    return Resources.Resources.dBUnit;
                else
                    return Resources.Resources.dBmUnit;
            }
        } 
        public string ValueEntryPlaceHolder { get { return Resources.Resources.ManualResultValuePlaceHolder; } }
        public string ResultRemoveTitle { get { return Resources.Resources.ManualResultRemove; } }

        public MeasurementType ResultType
        {
            get
            {
                return resultType;
            }
            set
            {
                resultType = value;
            }
        }

        public ObservableCollection<Model.ManualResult> ManualResultModelCollection
        {
            get { return manualResultModelCollection; }
            set { manualResultModelCollection = value; }
        }

        public Model.ManualResult SelectedResult
        {
            get;
            set;
        }

        public ManualResultViewModel(ITestFlowResultService testFlowResultService, IMessageHub messageHub, BaseManualResultCreationViewModel baseManualResultCreationViewModel, ApplicationStates applicationStates)
            : base(messageHub)
        {
            ManualResultModelCollection = new ObservableCollection<Model.ManualResult>();
            this.baseManualResultCreationViewModel = baseManualResultCreationViewModel;
            this.appStates = applicationStates;
            this.testFlowResultService = testFlowResultService;

            AddNewResultCommand = new Command(AddNewResult);
            TypeViewCommand = new Command(GoToTypeView);
            WaveLengthViewCommand = new Command(GoToWaveLengthView);
            VerdictViewCommand = new Command(GoToVerdictView);
            RemoveResultCommand = new Command(RemoveResult);
        }

        /// <summary>
        /// Appends one row with verdict None. Its wavelength comes from the remembered array at the
        /// index equal to the current row count, and for Loss its reference does too. For example,
        /// with remembered wavelengths {"1310", "1550"}, the first row gets "1310", the second
        /// "1550" and a third none.
        /// </summary>
        public void PopulateCollection(bool isRemovableResult= false)
        {
            Model.ManualResult model = new Model.ManualResult
            {
                Verdict = TestVerdict.None,
                CanRemove = isRemovableResult
            };

            if (LastSelectedWavelengths != null &&
                !isAnyValueRemoved && 
                LastSelectedWavelengths.Length > manualResultModelCollection.Count)
            {
                model.Wavelength = LastSelectedWavelengths[manualResultModelCollection.Count];

                if (ResultType == MeasurementType.Loss)
                {
                    if (LastSelectedReferences != null &&
                        LastSelectedReferences.Length > manualResultModelCollection.Count)
                    {
                        // The reference array is length-checked on its own, because it may be null
                        // or left over from an earlier Loss save.
                        model.ReferenceValue = LastSelectedReferences[manualResultModelCollection.Count];
                    }
                }
            }

            ManualResultModelCollection.Add(model);
        }

        private void RemoveResult(object parameter)
        {
            // A parameter that is not one of the rows removes nothing. The flag below is still
            // set, so prefilling stops until Cancel.
            ManualResultModelCollection.Remove(parameter as Model.ManualResult);
            isAnyValueRemoved = true;
        }

        private void GoToTypeView()
        {
            // The type step opens only when the current test has no sub-test type name. Otherwise
            // the type stays as SetDefaultResultType chose it.
            if (string.IsNullOrEmpty(testFlowResultService.CurrentTest.TestInfo.TestProperties.SubTestType.Name))
                baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.Type;
        }

        private void GoToWaveLengthView(object parameter)
        {
            SelectedResult = parameter as Model.ManualResult;
            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.Wavelength;
        }

        private void GoToVerdictView(object parameter)
        {
            SelectedResult = parameter as Model.ManualResult;
            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.Verdict;
        }

        private void AddNewResult()
        {
            // Allows at most four rows; a fifth attempt shows an error and adds nothing. Rows
            // added here can be removed, unlike rows created with the default flag.
            if (ManualResultModelCollection.Count >= 4)
            {
                DisplayError(Resources.Resources.ManualResultMaxResultError);
                return;
            }
            PopulateCollection(true);
        }

        public void SetDefaultResultType()
        {
            // A sub-test type name equal to "Loss" selects Loss. Any other name, including an
            // empty or null one, selects Power.
            if (testFlowResultService.CurrentTest.TestInfo.TestProperties.SubTestType.Name == MeasurementType.Loss.ToString())
            {
                ResultType = MeasurementType.Loss;
                return;
            }
            ResultType = MeasurementType.Power;
        }

        /// <summary>
        /// Checks every row before changing any of them. A blank wavelength or value, or for Loss a
        /// blank reference, shows the blank error, and the check stops at the first failure. Only
        /// when all rows pass does the second loop rewrite the values into normalised form.
        /// </summary>
        private bool CheckValidValues()
        {

            foreach (Model.ManualResult manualModel in ManualResultModelCollection)
            {
                if (string.IsNullOrEmpty(manualModel.Wavelength))
                {
                    DisplayError(Resources.Resources.ManualResultBlankError);
                    return false;
                }

                if (string.IsNullOrEmpty(manualModel.Value))
                {
                    DisplayError(Resources.Resources.ManualResultBlankError);
                    return false;
                }

                // A value is rejected when it fails the final pattern or is all zeros, unless
                // HandleZeros returns "0". So "0" passes, while "-0" and "12.345" (three decimals)
                // are rejected.
                if (!Regex.IsMatch(manualModel.Value, FINAL_VALUE_VALIDATION) ||
                    Regex.IsMatch(manualModel.Value, ONLY_ZERO_VALIDATION))
                {
                    if (HandleZeros(manualModel.Value) != "0")
                    {
                        DisplayError(ResultType == MeasurementType.Power ? Resources.Resources.ManualResultPowerError : Resources.Resources.ManualResultLossError);
                        return false;
                    }
                }

                if (ResultType == MeasurementType.Loss)
                {
                    if (string.IsNullOrEmpty(manualModel.ReferenceValue))
                    {
                        DisplayError(Resources.Resources.ManualResultBlankError);
                        return false;
                    }
                    if (!Regex.IsMatch(manualModel.ReferenceValue, FINAL_REFERENCE_VALIDATION) ||
                        Regex.IsMatch(manualModel.ReferenceValue, ONLY_ZERO_VALIDATION))
                    {
                        if (HandleZeros(manualModel.ReferenceValue) != "0")
                        {
                            DisplayError(Resources.Resources.ManualResultReferenceError);
                            return false;
                        }
                    }
                }
            }

            foreach (Model.ManualResult manualModel in ManualResultModelCollection)
            {
                // The comma becomes a dot before TrimLeadingZeros parses with the invariant
                // culture, and any trailing dot is trimmed. For example, ">007," becomes ">007.",
                // then ">007", then ">7", and "12,50" ends as "12.5".
                manualModel.Value = manualModel.Value.Replace(',', '.');
                manualModel.Value = manualModel.Value.TrimEnd('.');
                manualModel.Value = TrimLeadingZeros(manualModel.Value);

                if (ResultType == MeasurementType.Loss)
                {
                    manualModel.ReferenceValue = manualModel.ReferenceValue.Replace(',', '.');
                    manualModel.ReferenceValue = manualModel.ReferenceValue.TrimEnd('.');
                    manualModel.ReferenceValue = TrimLeadingZeros(manualModel.ReferenceValue);
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the value without its &gt; or &lt; marker, then writes it back in invariant form
        /// with the marker restored. This drops leading zeros and trailing decimal zeros, so
        /// "&lt;0012.50" gives "&lt;12.5". Any parse failure returns the input unchanged, as with
        /// "abc".
        /// </summary>
        public string TrimLeadingZeros(string value)
        {
            try
            {
                // The invariant culture is used, so "." is always read and written as the decimal
                // separator, whatever the device's culture settings are.
                double doubleValue = double.Parse(value.Replace(">", "").Replace("<", ""), CultureInfo.InvariantCulture);
                if (value.Contains(">"))
                    return ">" + doubleValue.ToString(CultureInfo.InvariantCulture);
                if (value.Contains("<"))
                    return "<" + doubleValue.ToString(CultureInfo.InvariantCulture);
                return doubleValue.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Returns "0" when the value, with &gt; and &lt; removed, parses to zero and has no minus
        /// sign. In every other case, including "-0", blank input, a lone separator or an
        /// unparsable string, it returns the input. Unlike TrimLeadingZeros, it parses with the
        /// current culture.
        /// </summary>
        public string HandleZeros(string value)
        {
            try
            {
                string doubleValue = value.Replace(">", "").Replace("<", "");
                if (doubleValue.Contains("-"))
                {
                    string simpleValue = doubleValue.Replace("-", "");
                    if (string.IsNullOrEmpty(simpleValue) || simpleValue == "," || simpleValue == ".")
                        return value;
                    if (double.Parse(simpleValue) == 0)
                        return value;
                }

                if (string.IsNullOrEmpty(doubleValue))
                    return value;
                if (double.Parse(doubleValue) == 0)
                    return "0";
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Because this is async void, callers carry on without waiting for the alert to be
        /// dismissed.
        /// </summary>
        private async void DisplayError(string message)
        {
            await appStates.DisplayAlert(Resources.Resources.GeneralError, message, Resources.Resources.Ok);
        }

        /// <summary>
        /// The loading popup is closed before the values are remembered and the view is reset. If
        /// the save fails, the loading popup is closed and an error is shown, leaving the entry open.
        /// </summary>
        private async void SaveResult()
        {
            try
            {
                LoadingPopup loadingPopup = new LoadingPopup();
                await PopupNavigation.Instance.PushAsync(loadingPopup, true);
                testFlowResultService.CreateAndSaveOpmMeasurement();
                await PopupNavigation.Instance.PopAllAsync(true);

                // Must run before Cancel, because Cancel clears the rows these values are read
                // from.
                SaveWavelengthReferenceValues();
                Cancel();
            }
            catch (Exception ex)
            {
                // Pops every popup only when the stack is not empty, since the failure may come
                // before the push completes or after the pop.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync(true);
                DisplayError(ex.Message);
            }
        }

        private void SaveWavelengthReferenceValues()
        {
            LastSelectedWavelengths = ManualResultModelCollection.Select(a => a.Wavelength).ToArray();

            if (ResultType == MeasurementType.Loss)
            {
                LastSelectedReferences = ManualResultModelCollection.Select(a => a.ReferenceValue).ToArray();
            }
        }

        protected override void Cancel()
        {
            // Leaves the entry flow, drops every row and re-enables prefilling for the rows
            // created next time.
            baseManualResultCreationViewModel.CurrentManualResultView = ManualResultSteps.None;
            ManualResultModelCollection.Clear();
            isAnyValueRemoved = false;
        }

        protected override async void Next()
        {
            if (CheckValidValues())
            {
                // When the test's results are already Completed, the user is asked before they are
                // overwritten. Answering no discards the entered rows through Cancel instead of
                // saving.
                if (testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.CompletionStatus == CompletionStatus.Completed)
                {
                    bool response = await appStates.DisplayUserResponseAlert(
                        Resources.Resources.ManualResultOverwriteTitle,
                        Resources.Resources.ManualResultOverwriteError,
                        Resources.Resources.GeneralYes,
                        Resources.Resources.GeneralNo);
                    if (response)
                        SaveResult();
                    else
                        Cancel();
                }
                else
                    SaveResult();
            }
        }
    }
}
