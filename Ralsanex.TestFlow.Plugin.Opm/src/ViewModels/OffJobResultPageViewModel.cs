/*
 * Drives the off-job result page title and back navigation. On each measure update it may leave
 * the page: when no result remains and no modal page is open, it closes the local report through
 * the file service and pops the application state. Otherwise, it rebuilds TypeNWavelength from the
 * first measurement's type, wavelength, readings and the auto-wavelength flag. GoBack pops the
 * application state directly.
 */
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Resources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
    public class OffJobResultPageViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// A wavelength name containing this text is shown on its own, without the formatted
        /// length.
        /// </summary>
        private const string ITU_TEXT = "ITU";

        #endregion
        #region Variables

        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;

        #endregion

        #region Public Properties

        public string PageTitle => Resources.OPMMeasurement;
        public string TypeNWavelength
        {
            get => Get<string>();
            private set => Set(value);
        }

        public bool IsMultiWavelength
        {
            get => Get<bool>();
            private set => Set(value);
        }

        #endregion

        #region Constructors
        public OffJobResultPageViewModel(ApplicationStates appStates, IOffJobResultService resultService, IMessageHub messageHub) : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            Subscribe<OnCurrentMeasureUpdated>(OnCurrentMeasureUpdated);
        }

        #endregion

        #region Private Methods

        private void OnCurrentMeasureUpdated(OnCurrentMeasureUpdated obj)
        {
            // The title is cleared first. A path that builds nothing leaves it empty, such as a
            // null OpmMeasurement or a missing result while a modal page is open.
            TypeNWavelength = string.Empty;
            if (resultService.CurrentResult == null && appStates.GetModalPageCount() == 0)
            {
                var serviceInstance = Factory.IocInstance.Get<IFileService>();
                serviceInstance.CloseLocalReport();
                appStates.PopApplicationState();
            }
            else if (resultService.CurrentResult != null && resultService.CurrentResult.OpmMeasurement != null)
            {
                var isAutoWavelength = resultService.CurrentResult.OpmMeasurement.AutoWavelength;
                // With more than one measurement, the wavelength text and the min/max prefix are
                // dropped and only the type is shown.
                IsMultiWavelength = resultService.CurrentResult.OpmMeasurement.Measurements.Length > 1;

                var measurement = resultService.CurrentResult.OpmMeasurement.Measurements.FirstOrDefault();
                var measurementType = measurement?.Type;
                var wavelength = measurement?.Wavelength;

                string wavelengthWithUnit = string.Empty;

                if (IsMultiWavelength)
                {
                    wavelengthWithUnit = string.Empty;
                }
                else if (wavelength != null)
                {
                    // A name containing ITU gives "name ", any other name gives "name length", and
                    // no name gives "length ". For example, no name with a length of "1310 nm"
                    // gives "1310 nm ".
                    if (!string.IsNullOrEmpty(wavelength.Name))
                    {
                        if (wavelength.Name.Contains(ITU_TEXT))
                        {
                            wavelengthWithUnit = wavelength.Name + " ";
                        }
                        else
                        {
                            wavelengthWithUnit = wavelength.Name + " " + wavelength.Formatted.Length;
                        }
                    }
                    else
                    {
                        wavelengthWithUnit = wavelength.Formatted.Length + " ";
                    }
                }

                // The auto-wavelength text is appended after the trailing space that the branches
                // above leave.
                wavelengthWithUnit = isAutoWavelength ? wavelengthWithUnit + Resources.AutoWavelength : wavelengthWithUnit;
                string typeLocalization = measurementType == MeasurementType.Loss ? Resources.Loss : Resources.Power;
                // The min/max prefix appears only for a single measurement whose readings include
                // a Min or Max kind.
                string displayType = IsMultiWavelength || measurement == null ||
                       !measurement.Readings.Any(x => x.Kind == ReadingKind.Min ||
                       x.Kind == ReadingKind.Max)
                       ? string.Empty
                       : Resources.MinMax + " ";
                typeLocalization = displayType + typeLocalization;
                // For example, a single power measurement at "1310 nm" with a Min reading, no name
                // and no auto wavelength gives the localized MinMax text, a space, the power text,
                // a space, then "1310 nm ".
                TypeNWavelength = typeLocalization + " " + wavelengthWithUnit;
            }

        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Pops the state without closing the local report, unlike the no-result path above.
        /// </summary>
        internal void GoBack()
        {
            appStates.PopApplicationState();
        }
        #endregion

    }
}
