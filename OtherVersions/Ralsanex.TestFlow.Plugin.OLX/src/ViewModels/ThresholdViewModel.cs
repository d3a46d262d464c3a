/*
 * Builds the list of OTDR threshold rows shown for the current off-job result, either for the
 * selected link element or for the whole link, and decides whether that list is visible. Each
 * trigger funnels into UpdateThresholds, which rebuilds everything from scratch: a new
 * measurement, a new distance unit, a change of SourcePage, or a change of the result's
 * SelectedLinkElement. Only the first OTDR threshold set of the measurement is read. Each row
 * reads "name: value", and the value becomes Disabled when that threshold is missing or not
 * applicable. Rows are gathered in a private collection, then published as a fresh list copy
 * together with a row-based list height.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Threshold;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Messages.OffJob;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;
using static Ralsanex.TestFlow.Plugin.OLX.Resources.Resources;

// Resharper disable once CheckNamespace
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class ThresholdViewModel : BaseViewModel
    {
        private readonly string elementDetails;
        private readonly string linkDetails;

        private readonly IOffJobResultService offJobResultService;
        private readonly IDistanceUnitService distanceUnitService;

        /// <summary>
        /// Working buffer that UpdateThresholds clears and refills on every rebuild; the public
        /// ThresholdItemList only receives a copy of it once all rows are added.
        /// </summary>
        private ObservableCollection<string> thresholdItemList;
        private OtdrFormatter elementOtdrFormatter;
        private OtdrFormatter linkOtdrFormatter;
        private int thresholdCount;

        /// <summary>
        /// First entry of the measurement's OTDR threshold list, or null when that list is empty;
        /// every Create/Add helper checks for null and then shows Disabled.
        /// </summary>
        private BasicThreshold basicThreshold;

        public string ThresholdHeading => Resources.Resources.ThresholdHeading;
        public string ElementDetails => elementDetails;
        public string LinkDetails => linkDetails;

        /// <summary>
        /// Replaced with a new List copy on each rebuild rather than edited in place.
        /// </summary>
        public List<string> ThresholdItemList
        {
            get => Get<List<string>>();
            private set => Set(value);
        }

        /// <summary>
        /// UpdateThresholds sets this to 25 per row plus 5, so five link rows give 5 * 25 + 5 =
        /// 130.
        /// </summary>
        public double ListHeight
        {
            get => Get<double>();
            set => Set(value);
        }

        public bool DisplayThresholds
        {
            get => Get<bool>();
            set => Set(value);
        }

        public string SourcePage
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Reacts to an updated current measurement by rebuilding the whole list.
        /// </summary>
        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateThresholds();
        }

        /// <summary>
        /// Rebuilds so that loss and distance values are formatted again in the newly chosen
        /// distance unit.
        /// </summary>
        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateThresholds();
        }

        /// <summary>
        /// Copies the service's current unit into both formatters; UpdateThresholds calls this
        /// first, so every value in one rebuild uses the same current unit.
        /// </summary>
        private void UpdateDistanceUnit()
        {
            elementOtdrFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
            linkOtdrFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
        }

        /// <summary>
        /// Only a SourcePage change matters here, because SourcePage decides between element rows
        /// and link rows.
        /// </summary>
        private void ThresholdViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SourcePage))
            {
                UpdateThresholds();
            }
        }

        /// <summary>
        /// Rebuilds when another link element is selected, since element rows depend on the
        /// selected element's type and status.
        /// </summary>
        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TestRecordLinkResult.SelectedLinkElement))
            {
                UpdateThresholds();
            }
        }

        /// <summary>
        /// Detaching before attaching keeps at most one subscription of
        /// CurrentMeasure_PropertyChanged on the current result, even if this runs several times
        /// for the same result.
        /// </summary>
        private void UpdateCurrentResult()
        {
            if (offJobResultService.CurrentResult != null)
            {
                offJobResultService.CurrentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
                offJobResultService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
            }

            UpdateThresholds();
        }

        /// <summary>
        /// Rows are plain strings of the form "name: value", with the names taken from the
        /// Resources strings.
        /// </summary>
        private void CreateAndAddThresholdItem(string itemName, string itemValue)
        {
            thresholdItemList.Add($"{itemName}: {itemValue}");
        }

        private void CreateSpliceLossThreshold()
        {
            var spliceLossValue = Disabled;
            if (basicThreshold != null && basicThreshold.SpliceLoss.Applicable)
            {
                spliceLossValue = new Loss(basicThreshold.SpliceLoss.Fail).ToString("U", elementOtdrFormatter);
            }

            CreateAndAddThresholdItem(SpliceLoss, spliceLossValue);
        }

        /// <summary>
        /// Same pattern as splice loss, but the fail level is formatted with the "U2" specifier
        /// instead of "U".
        /// </summary>
        private void CreateConnectorLossThreshold()
        {
            var connectorLossValue = Disabled;
            if (basicThreshold != null && basicThreshold.ConnectorLoss.Applicable)
            {
                connectorLossValue = new Loss(basicThreshold.ConnectorLoss.Fail).ToString("U2", elementOtdrFormatter);
            }

            CreateAndAddThresholdItem(ConnectorLoss, connectorLossValue);
        }

        private void CreateConnectorReflectanceThreshold()
        {
            var connectorReflectanceValue = Disabled;
            if (basicThreshold != null && basicThreshold.Reflectance.Applicable)
            {
                connectorReflectanceValue = new Reflectance(basicThreshold.Reflectance.Fail).ToString("U", elementOtdrFormatter);
            }

            CreateAndAddThresholdItem(ConnectorReflectance, connectorReflectanceValue);
        }

        /// <summary>
        /// Always adds five rows in fixed order: minimum and maximum link loss, minimum and maximum
        /// link length, then link ORL. Losses and ORL use the link formatter, lengths use its
        /// Distance part with "S5", and any missing or non-applicable threshold shows Disabled.
        /// </summary>
        private void AddLinkThresholdItems()
        {
            var linkLossMinimum = Disabled;
            if (basicThreshold != null && basicThreshold.MinimumSpanLoss.Applicable)
            {
                linkLossMinimum = new Loss(basicThreshold.MinimumSpanLoss.Fail).ToString("U", linkOtdrFormatter);
            }

            CreateAndAddThresholdItem(LinkLossMinimum, linkLossMinimum);

            var linkLossMaximum = Disabled;
            if (basicThreshold != null && basicThreshold.MaximumSpanLoss.Applicable)
            {
                linkLossMaximum = new Loss(basicThreshold.MaximumSpanLoss.Fail).ToString("U", linkOtdrFormatter);
            }

            CreateAndAddThresholdItem(LinkLossMaximum, linkLossMaximum);

            var linkLengthMinimum = Disabled;
            if (basicThreshold != null && basicThreshold.MinimumSpanLength.Applicable)
            {
                linkLengthMinimum = new Distance(basicThreshold.MinimumSpanLength.Fail).ToString("S5", linkOtdrFormatter.Distance);
            }

            CreateAndAddThresholdItem(LinkLengthMinimum, linkLengthMinimum);

            var linkLengthMaximum = Disabled;
            if (basicThreshold != null && basicThreshold.MaximumSpanLength.Applicable)
            {
                linkLengthMaximum = new Distance(basicThreshold.MaximumSpanLength.Fail).ToString("S5", linkOtdrFormatter.Distance);
            }

            CreateAndAddThresholdItem(LinkLengthMaximum, linkLengthMaximum);

            var linkOrl = Disabled;
            if (basicThreshold != null && basicThreshold.SpanOrl.Applicable)
            {
                linkOrl = new Orl(basicThreshold.SpanOrl.Fail).ToString("U", linkOtdrFormatter);
            }

            CreateAndAddThresholdItem(LinkOrl, linkOrl);
        }

        /// <summary>
        /// Rows depend on the element kind: a group gets splice loss, connector loss and
        /// reflectance; a fiber splice or aerial cable start gets splice loss only; any other
        /// element gets connector loss and reflectance. In the group branch and the default branch,
        /// a FiberCableStart element skips connector loss.
        /// </summary>
        private void AddElementThresholdItems(BaseLinkElement localElement)
        {
            if (BaseLinkElement.IsGroup(localElement))
            {
                CreateSpliceLossThreshold();

                if (localElement.Type != LinkElementType.FiberCableStart)
                {
                    CreateConnectorLossThreshold();
                }

                CreateConnectorReflectanceThreshold();
            }
            else if (localElement.Type == LinkElementType.FiberSplice || localElement.Type == LinkElementType.AerialCableStart)
            {
                CreateSpliceLossThreshold();
            }
            else
            {
                if (localElement.Type != LinkElementType.FiberCableStart)
                {
                    CreateConnectorLossThreshold();
                }

                CreateConnectorReflectanceThreshold();
            }
        }

        private void UpdateThresholds()
        {
            UpdateDistanceUnit();

            AdvisoryModeExtensions advisoryModeExtensions = new AdvisoryModeExtensions();

            // When any part of this chain is null, only the formatter units change, and
            // ThresholdItemList, ListHeight and DisplayThresholds keep their earlier values.
            if (offJobResultService.CurrentResult?.OlmMeasurement?.Thresholds?.Otdr != null)
            {
                var showLinkThreshold = false;
                var showPassHexOptical = false;
                // Reset here so that an empty threshold list leaves basicThreshold null instead of
                // keeping the previous result's first entry.
                basicThreshold = null;
                thresholdCount = offJobResultService.CurrentResult.OlmMeasurement.Thresholds.Otdr.Count;
                if (thresholdCount > 0)
                {
                    basicThreshold = offJobResultService.CurrentResult.OlmMeasurement.Thresholds.Otdr[0];
                }

                thresholdItemList.Clear();
                var hasSubLinkElements = offJobResultService.CurrentResult.SelectedLinkElement != null
                    && offJobResultService.CurrentResult.SelectedLinkElement.SubLinkElements.Count != 0;

                // Element rows need a selected element; when none is selected, this branch is
                // skipped.
                if (SourcePage == elementDetails && (offJobResultService.CurrentResult.SelectedLinkElement != null))
                {
                    // An element flagged NotAffectingLinkStatus gets no rows, and
                    // showLinkThreshold hides the list.
                    if ((offJobResultService.CurrentResult.SelectedLinkElement.Status & LinkElementStatus.NotAffectingLinkStatus) == LinkElementStatus.NotAffectingLinkStatus)
                    {
                        showLinkThreshold = true;
                    }
                    else if (offJobResultService.CurrentResult.SelectedLinkElement.Type == LinkElementType.HexagonalOpticalFiber)
                    {
                        // A hexagonal optical fiber element only gets rows when it has
                        // sub-elements; without them, showPassHexOptical hides the list.
                        showPassHexOptical = true;
                        if (hasSubLinkElements)
                        {
                            AddElementThresholdItems(offJobResultService.CurrentResult.SelectedLinkElement);
                        }
                    }
                    else
                    {
                        AddElementThresholdItems(offJobResultService.CurrentResult.SelectedLinkElement);
                    }
                }
                else if (SourcePage == linkDetails)
                {
                    AddLinkThresholdItems();
                }

                // Publishes a copy of the buffer, so later rebuilds do not alter the list already
                // handed out.
                ThresholdItemList = thresholdItemList.ToList();
                ListHeight = (ThresholdItemList.Count * 25) + 5;
                bool showThreshold = advisoryModeExtensions.IsSupportAdvisoryMode(offJobResultService.CurrentResult
                    .TestRecord);
                // The whole || chain is the condition of ?:, so the list shows only when advisory
                // mode is not supported, no hide flag holds and at least one row exists. For
                // example, advisory-mode support alone hides five link rows.
                DisplayThresholds = showThreshold || showLinkThreshold || (showPassHexOptical && !hasSubLinkElements) || ThresholdItemList.Count == 0 ? false : true;
            }
        }
    }
}
