/*
 * Builds the text lines of OTDR pass/fail thresholds, each shaped "name: value", for either an
 * element-details page or a link-details page. Every path ends in UpdateThresholds. It is called
 * from the constructor, from a change of SourcePage, from a change of SelectedLinkElement on the
 * current result, and from measure or distance unit update messages. Each run refreshes the unit
 * on two cloned formatters and takes the first OTDR threshold as a BasicThreshold. It then refills
 * a working collection and publishes a copy in ThresholdItemList, together with a matching
 * ListHeight and a DisplayThresholds flag.
 */
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Threshold;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class ThresholdViewModel : BaseViewModel
    {
        /// <summary>
        /// Page keys compared against SourcePage. They are also exposed through ElementDetails and
        /// LinkDetails, so the view can set SourcePage to a value that matches.
        /// </summary>
        private readonly string elementDetails;
        private readonly string linkDetails;

        private readonly IOffJobResultService offJobResultService;
        private readonly IDistanceUnitService distanceUnitService;

        /// <summary>
        /// Working buffer, cleared and refilled on every update, then copied into ThresholdItemList
        /// so the bound property gets a new list each time.
        /// </summary>
        private ObservableCollection<string> thresholdItemList;

        /// <summary>
        /// Private clones of the current formatter. Setting their distance unit here does not touch
        /// the shared CurrentFormatter. The element clone formats element thresholds and the link
        /// clone formats link thresholds.
        /// </summary>
        private OtdrFormatter elementOtdrFormatter;
        private OtdrFormatter linkOtdrFormatter;
        private int thresholdCount;
        /// <summary>
        /// First OTDR threshold, cast to BasicThreshold. It is null when the list is empty or the
        /// first entry is of another type, and every item then shows the Disabled text.
        /// </summary>
        private BasicThreshold basicThreshold;

        public ThresholdViewModel(IMessageHub messageHub, IOffJobResultService offJobResultService, IDistanceUnitService distanceUnitService)
            : base(messageHub)
        {
            elementDetails = "ElementDetails";
            linkDetails = "LinkDetails";
            this.offJobResultService = offJobResultService;
            this.distanceUnitService = distanceUnitService;
            thresholdItemList = new ObservableCollection<string>();
            elementOtdrFormatter = OtdrFormatter.CurrentFormatter.Clone() as OtdrFormatter;
            linkOtdrFormatter = OtdrFormatter.CurrentFormatter.Clone() as OtdrFormatter;

            // Listens to its own PropertyChanged so that assigning SourcePage rebuilds the list.
            PropertyChanged += ThresholdViewModel_PropertyChanged;
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            Subscribe<OnCurrentUnitUpdates>(UpdateCurrentDistanceUnit);
            // Until SourcePage is set, neither page branch matches. The initial build therefore
            // yields an empty list and DisplayThresholds false, provided threshold data exists.
            UpdateCurrentResult();
        }

        public string ThresholdHeading => Resources.Resources.ThresholdHeading;

        public string ElementDetails => elementDetails;

        public string LinkDetails => linkDetails;

        public List<string> ThresholdItemList
        {
            get => Get<List<string>>();
            private set => Set(value);
        }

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

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateThresholds();
        }

        private void UpdateCurrentDistanceUnit(OnCurrentUnitUpdates obj)
        {
            UpdateThresholds();
        }

        private void UpdateDistanceUnit()
        {
            elementOtdrFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
            linkOtdrFormatter.DistanceUnit = distanceUnitService.CurrentUnit;
        }

        /// <summary>
        /// Only SourcePage triggers a rebuild. ListHeight, ThresholdItemList and DisplayThresholds
        /// are set inside UpdateThresholds and raise this event too, so reacting to them would
        /// re-enter the update.
        /// </summary>
        private void ThresholdViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SourcePage):
                    UpdateThresholds();
                    break;
            }
        }

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The property name is matched as a literal string, so it must stay in step with
                // the property on the current result.
                case "SelectedLinkElement":
                    UpdateThresholds();
                    break;
            }
        }

        private void UpdateCurrentResult()
        {
            if (offJobResultService.CurrentResult != null)
            {
                // Removing the handler before adding it keeps it attached only once, even if this
                // runs more than once for the same result.
                offJobResultService.CurrentResult.PropertyChanged -= CurrentMeasure_PropertyChanged;
                offJobResultService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;

            }

            UpdateThresholds();
        }

        private void CreateAndAddThresholdItem(string itemName, string itemValue)
        {
            thresholdItemList.Add(itemName + ": " + itemValue);
        }

        /// <summary>
        /// Each threshold item defaults to the Disabled text. It shows the formatted Fail value
        /// only when a BasicThreshold exists and that threshold is marked Applicable.
        /// </summary>
        private void CreateSpliceLossThreshold()
        {
            string testCriteria = Resources.Resources.Disabled;

            // Splice Loss
            if (basicThreshold != null && basicThreshold.SpliceLoss.Applicable)
            {
                testCriteria =
                    new Loss(basicThreshold.SpliceLoss.Fail).ToString("U",

                                                                       elementOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.SpliceLoss, testCriteria);
        }

        private void CreateConnectorLossThreshold()
        {
            string testCriteria = Resources.Resources.Disabled;

            // Connector Loss
            if (basicThreshold != null && basicThreshold.ConnectorLoss.Applicable)
            {
                testCriteria =
                    new Loss(basicThreshold.ConnectorLoss.Fail).ToString("U2",

                                                                          elementOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.ConnectorLoss, testCriteria);
        }

        private void CreateConnectorReflectanceThreshold()
        {
            string testCriteria = Resources.Resources.Disabled;

            // Connector Reflectance
            if (basicThreshold != null && basicThreshold.Reflectance.Applicable)
            {
                testCriteria =
                    new Reflectance(basicThreshold.Reflectance.Fail).ToString("U",

                                                                               elementOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.ConnectorReflectance, testCriteria);
        }

        /// <summary>
        /// Always adds five items in a fixed order: minimum loss, maximum loss, minimum length,
        /// maximum length, and ORL. Each item falls back to Disabled on its own.
        /// </summary>
        private void AddLinkThresholdItems()
        {
            string testCriteria = Resources.Resources.Disabled;

            // Min link loss
            if (basicThreshold != null && basicThreshold.MinimumSpanLoss.Applicable)
            {
                testCriteria =
                    new Loss(basicThreshold.MinimumSpanLoss.Fail).ToString("U",

                                                                            linkOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.LinkLossMinimum, testCriteria);

            // Max link loss
            testCriteria = Resources.Resources.Disabled;
            if (basicThreshold != null && basicThreshold.MaximumSpanLoss.Applicable)
            {
                testCriteria =
                    new Loss(basicThreshold.MaximumSpanLoss.Fail).ToString("U",

                                                                            linkOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.LinkLossMaximum, testCriteria);

            // Min link length
            testCriteria = Resources.Resources.Disabled;
            if (basicThreshold != null && basicThreshold.MinimumSpanLength.Applicable)
            {
                // Lengths are formatted through the link formatter's Distance formatter, so they
                // use the distance unit set in UpdateDistanceUnit.
                testCriteria =
                    new Distance(basicThreshold.MinimumSpanLength.Fail).ToString("S5",

                                                                                  linkOtdrFormatter.Distance);
            }
            CreateAndAddThresholdItem(Resources.Resources.LinkLengthMinimum, testCriteria);


            // Max link length
            testCriteria = Resources.Resources.Disabled;
            if (basicThreshold != null && basicThreshold.MaximumSpanLength.Applicable)
            {
                testCriteria =
                    new Distance(basicThreshold.MaximumSpanLength.Fail).ToString("S5",

                                                                                  linkOtdrFormatter.Distance);
            }
            CreateAndAddThresholdItem(Resources.Resources.LinkLengthMaximum, testCriteria);

            // link ORL
            testCriteria = Resources.Resources.Disabled;
            if (basicThreshold != null && basicThreshold.SpanOrl.Applicable)
            {
                testCriteria = new Orl(basicThreshold.SpanOrl.Fail).ToString("U", linkOtdrFormatter);
            }
            CreateAndAddThresholdItem(Resources.Resources.LinkOrl, testCriteria);
        }

        /// <summary>
        /// A group gets all three element items. A splice or fiber gets splice loss only. Every
        /// other element type gets connector loss and reflectance.
        /// </summary>
        private void AddElementThresholdItems(BaseLinkElement localElement)
        {
            if (BaseLinkElement.IsGroup(localElement))
            {
                CreateSpliceLossThreshold();
                CreateConnectorLossThreshold();
                CreateConnectorReflectanceThreshold();
            }
            else
            {
                if (localElement.Type == LinkElementType.Splice ||
                    localElement.Type == LinkElementType.Fiber)
                {
                    CreateSpliceLossThreshold();
                }
                else
                {
                    CreateConnectorLossThreshold();
                    CreateConnectorReflectanceThreshold();
                }
            }
        }

        private void UpdateThresholds()
        {
            // Runs before the data checks, so the formatters get the current unit even when
            // nothing is rebuilt.
            UpdateDistanceUnit();
            AdvisoryModeExtensions advisoryModeExtensions = new AdvisoryModeExtensions();
            // If any link in this chain is null, the previous list, height and display flag are
            // left as they were.
            if (offJobResultService.CurrentResult != null && offJobResultService.CurrentResult.OlmMeasurement != null && offJobResultService.CurrentResult.OlmMeasurement.Thresholds != null &&
                           offJobResultService.CurrentResult.OlmMeasurement.Thresholds.Otdr != null)
            {
                bool orphanElementDetected = false;
                // Reset so that a threshold from an earlier measurement is not reused when the
                // list is now empty.
                basicThreshold = null;
                thresholdCount = offJobResultService.CurrentResult.OlmMeasurement.Thresholds.Otdr.Count;

                if (thresholdCount > 0)
                {
                    basicThreshold = offJobResultService.CurrentResult.OlmMeasurement.Thresholds.Otdr[0] as BasicThreshold;
                }

                thresholdItemList.Clear();

                // On the element page with no selected element, the list stays empty.
                if (SourcePage == elementDetails && offJobResultService.CurrentResult.SelectedLinkElement != null)
                {
                    // Orphan is tested as a bit in the status flags. An orphan element adds no
                    // items and forces the thresholds to be hidden.
                    if ((offJobResultService.CurrentResult.SelectedLinkElement.Status & LinkElementStatus.Orphan) == LinkElementStatus.Orphan)
                    {
                        orphanElementDetected = true; //Orphans are not supported under advisory mode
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

                ThresholdItemList = thresholdItemList.ToList();

                // 25 per line plus 5. For example, the five link items give 5 × 25 + 5 = 130, and
                // a splice element with one item gives 30.
                ListHeight = (ThresholdItemList.Count * 25) + 5;

                bool isSupportedAdvisoryMode = advisoryModeExtensions.IsSupportAdvisoryMode(offJobResultService.CurrentResult.TestRecord);
                // Thresholds are shown only when the test record is not in a supported advisory
                // mode, the element is not an orphan, and at least one item exists.
                DisplayThresholds = ((isSupportedAdvisoryMode || orphanElementDetected || ThresholdItemList.Count == 0) ? false : true);
            }
        }
    }
}
