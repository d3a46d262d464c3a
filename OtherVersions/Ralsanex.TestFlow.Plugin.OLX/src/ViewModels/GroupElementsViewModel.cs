/*
 * Builds the rows listing the sub-elements of the link element selected in the current off-job
 * result. It subscribes once to that result's PropertyChanged and reruns UpdateResults whenever
 * SelectedLinkElementCore changes. UpdateResults clears GroupElementsList and, for each visible
 * sub-element, formats position, loss and reflectance, validates loss and reflectance against
 * thresholds built from the OLM measurement, and adds one GroupElementsModel through
 * AddGroupElementsList, which raises RefreshGroupSubElements after every addition.
 * DisplayGroupDetails tells the view whether the selected element has any sub-elements at all.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using OffJob = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class GroupElementsViewModel : BaseViewModel
    {
        /// <summary>
        /// Placeholder shown where a figure does not apply: splitter and unexpected losses, and
        /// unexpected reflectance.
        /// </summary>
        const string THREE_DASH = "---";

        /// <summary>
        /// Raised once per row added, not once per rebuild, so a listener runs as many times as
        /// there are visible sub-elements.
        /// </summary>
        public delegate void RefreshGroupSubElement();

        public event RefreshGroupSubElement RefreshGroupSubElements;

        private readonly IOffJobResultService resultsService;
        private readonly IDistanceUnitService distanceUnitService;

        public ObservableCollection<GroupElementsModel> GroupElementsList { get => Get<ObservableCollection<GroupElementsModel>>(); private set => Set(value); }

        public bool DisplayGroupDetails { get => Get<bool>(); private set => Set(value); }

        public string SubElements => OffJob.SubElements;

        /// <summary>
        /// Overwritten for each visible sub-element, so after a rebuild it holds the core built for
        /// the last one processed.
        /// </summary>
        public LinkElementCore SubLinkElementCore { get => Get<LinkElementCore>(); private set => Set(value); }

        public GroupElementsViewModel(IOffJobResultService resultsService, IDistanceUnitService distanceUnitService, IMessageHub messageHub) : base(messageHub)
        {
            this.resultsService = resultsService;
            this.distanceUnitService = distanceUnitService;
            GroupElementsList = new ObservableCollection<GroupElementsModel>();
            UpdateCurrentMeasure();
        }

        private void CurrentMeasure_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (resultsService.CurrentResult != null && e.PropertyName == nameof(resultsService.CurrentResult.SelectedLinkElementCore))
            {
                UpdateResults();
            }
        }

        private void UpdateCurrentMeasure()
        {
            if (resultsService.CurrentResult != null)
            {
                resultsService.CurrentResult.PropertyChanged += CurrentMeasure_PropertyChanged;
                UpdateResults();
            }
        }

        void UpdateResults()
        {
            // Without a result or an OLM measurement the list is left as it was, not cleared.
            if (resultsService.CurrentResult != null && resultsService.CurrentResult.OlmMeasurement != null)
            {
                int count = 0;
                bool isConnector = false;
                bool isLastElement = false;
                string subType = string.Empty;
                string subElementIndex = string.Empty;
                string reflectanceValue = string.Empty;
                string lossValue = string.Empty;
                string positionValue = string.Empty;
                Unit positionUnit;
                Distance position = (Distance)double.NaN;
                Loss loss = (Loss)double.NaN;
                Reflectance reflectance = (Reflectance)double.NaN;

                OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

                // Each rebuild starts from an empty list; the view sees a reset followed by one
                // addition per row.
                GroupElementsList.Clear();
                LinkElement selectedElement = resultsService.CurrentResult.SelectedLinkElement;

                if (selectedElement != null)
                {
                    // count1 counts every sub-element, hidden ones included, while count below
                    // advances only for visible ones; isLastElement is set when they match, so
                    // with three visible sub-elements the third one is marked last.
                    int count1 = resultsService.CurrentResult.SelectedLinkElement.SubLinkElements.Count;
                    // Any sub-element, even a hidden one, turns group details on; an empty list
                    // turns them off.
                    if (count1 != 0)
                    {
                        DisplayGroupDetails = true;
                    }
                    else
                    {
                        DisplayGroupDetails = false;
                    }

                    foreach (SubLinkElement element in selectedElement.SubLinkElements)
                    {
                        if (!element.Hidden)
                        {
                            subType = SetSubElementType(element.Type);

                            count++;

                            if (count == count1)
                            {
                                isLastElement = true;
                            }

                            position = new Distance(element.Position);
                            // The "W5" format also reports the unit used for scaling, which the
                            // row receives as ScaledUnit.
                            positionValue = position.ToString("W5", null, out positionUnit);

                            loss = new Loss(element.HighestLoss);
                            // Splitters and unexpected events show the dash placeholder; other
                            // types are formatted with "G2" by the shared formatter whose unit was
                            // set above.
                            lossValue = element.Type == LinkElementType.Splitter || element.Type == LinkElementType.Unexpected ? THREE_DASH : loss.ToString("G2", OtdrFormatter.CurrentFormatter);

                            // The thresholds object is rebuilt from the same OLM measurement for
                            // every visible sub-element.
                            var thresholds = ThresholdsValidator.Create(resultsService.CurrentResult.OlmMeasurement);
                            SubLinkElementCore = LinkElementBuilder.BuildSubLinkElement(resultsService.CurrentResult, selectedElement, element, thresholds);

                            // Each row carries three verdicts: the overall status from the built
                            // core, and loss and reflectance verdicts that stay Unavailable when
                            // the sub-element has no worst-loss or worst-reflectance event.
                            TestVerdict statusVerdict = SubLinkElementCore.TestVerdict;
                            TestVerdict lossVerdict = TestVerdict.Unavailable;
                            TestVerdict refelectanceVerdict = TestVerdict.Unavailable;
                            subElementIndex = SubLinkElementCore.TextInfo;

                            if (element.WorstLoss != null)
                            {
                                // The validator is chosen by the wavelength of the worst-loss
                                // event, so the loss is judged against that wavelength's
                                // thresholds.
                                lossVerdict = thresholds.GetValidator(element.WorstLoss.Wavelength).ValidateLoss(selectedElement, element, element.WorstLoss.PhysicalEvent.Loss).ToTestVerdict();
                            }

                            if (element.WorstReflectance != null)
                            {
                                // The above-threshold flag is read from the event status bits and
                                // passed along with the reflectance value.
                                refelectanceVerdict = thresholds.GetValidator(element.WorstReflectance.Wavelength).ValidateReflectance(selectedElement, element, element.WorstReflectance.PhysicalEvent.Reflectance, (element.WorstReflectance.PhysicalEvent.Status & EventStatus.IsAboveThresholdReflectance) == EventStatus.IsAboveThresholdReflectance).ToTestVerdict();
                            }

                            // Reset per row so a connector's values do not carry into the next
                            // sub-element; only connectors get a number and only unexpected events
                            // get the dash.
                            isConnector = false;
                            reflectanceValue = string.Empty;

                            if (element.Type == LinkElementType.Connector)
                            {
                                isConnector = true;
                                // Reflectance is built from the highest value together with the
                                // status of the first physical event with exactly that
                                // reflectance; if none matches, FirstOrDefault supplies the
                                // default status.
                                reflectance = new Reflectance(element.HighestReflectance,
                                   element.PhysicalEvents.Where(e => e.PhysicalEvent.Reflectance == element.HighestReflectance).
                                   Select(e => e.PhysicalEvent.Status).FirstOrDefault());
                                reflectanceValue = reflectance.ToString("G1", OtdrFormatter.CurrentFormatter);
                            }
                            else if (element.Type == LinkElementType.Splice)
                            {
                                isConnector = false;
                            }
                            else if (element.Type == LinkElementType.Unexpected)
                            {
                                isConnector = false;
                                reflectanceValue = THREE_DASH;
                            }

                            // positionUnit is always assigned here because the "W5" ToString call
                            // above sets it through its out parameter on every visible row.
                            AddGroupElementsList(SubLinkElementCore, subType, isConnector, subElementIndex, positionValue, lossValue, reflectanceValue, statusVerdict, lossVerdict, refelectanceVerdict, isLastElement, positionUnit.ToString());
                        }
                    }
                }
            }
        }

        void AddGroupElementsList(LinkElementCore subLinkElementCore,
                                            string subType,
                                            bool isConnector,
                                            string subElementIndex,
                                            string positionValue,
                                            string lossValue,
                                            string reflectanceValue,
                                            TestVerdict statusVerdict,
                                            TestVerdict lossVerdict,
                                            TestVerdict refelectanceVerdict,
                                            bool isLastElement,
                                            string scaledUnit)
        {
            GroupElementsModel groupElementModel = new GroupElementsModel() {
                SubLinkElementCore = subLinkElementCore,
                SubType = subType,
                IsConnector = isConnector,
                SubElementIndex = subElementIndex,
                PositionValue = positionValue,
                LossValue = lossValue,
                ReflectanceValue = reflectanceValue,
                StatusVerdict = statusVerdict,
                LossVerdict = lossVerdict,
                RefelectanceVerdict = refelectanceVerdict,
                IsLastElement = isLastElement,
                ScaledUnit = scaledUnit
            };
            GroupElementsList.Add(groupElementModel);

            // Listeners are notified after each single addition, while the list is still being
            // filled.
            RefreshGroupSubElements?.Invoke();
        }

        /// <summary>
        /// Maps each link element type to its localized label; any type not listed falls back to
        /// Unknown.
        /// </summary>
        string SetSubElementType(LinkElementType type)
        {
            switch (type)
            {
                case LinkElementType.Connector:
                    return OffJob.Connector;
                case LinkElementType.Splice:
                    return OffJob.Splice;
                case LinkElementType.Splitter:
                    return OffJob.Splitter;
                case LinkElementType.OutOfRange:
                    return OffJob.OutOfRange;
                case LinkElementType.Macrobend:
                    return OffJob.Macrobend;
                case LinkElementType.CouplerPort:
                    return OffJob.CouplerPort;
                case LinkElementType.Switch:
                    return OffJob.Switch;
                case LinkElementType.TamShort:
                    return OffJob.Tam;
                case LinkElementType.Unexpected:
                    return  OffJob.Unexpected;
                case LinkElementType.Coupler:
                    return OffJob.Coupler;

                default:
                    return OffJob.Unknown;
            }
        }
    }
}
