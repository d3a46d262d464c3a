/*
 * Keeps OverviewResults in step with the result service's current result so a view can draw the
 * link overview. It rebuilds on construction, on each OnCurrentMeasureUpdated message, and when
 * the current measure's SelectedLinkElementCore changes. After each rebuild it raises ReDraw on
 * the main thread. SetSelectedElementPosition turns a horizontal percentage into positions and
 * asks the current result to select the element there.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkOverviewViewModel : BaseViewModel
    {
        private readonly IOffJobResultService resultService;

        public OverviewResults OverviewResults
        {
            get => Get<OverviewResults>();
            private set => Set(value);
        }

        public MeasureCore CurrentMeasure
        {
            get => Get<MeasureCore>();
            private set => Set(value);
        }

        public delegate void RedrawSurface();
        public event RedrawSurface ReDraw;

        public LinkOverviewViewModel(IOffJobResultService resultService, IMessageHub messageHub) : base(messageHub)
        {
            this.resultService = resultService;
            UpdateCurrentMeasure();
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateCurrentMeasure();
        }

        private void ResultsService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IOffJobResultService.CurrentResult))
            {
                UpdateCurrentMeasure();
            }
        }

        #region update suface

        /// <summary>
        /// The handler is removed from the old measure before it is replaced. Without this the old
        /// measure would keep triggering rebuilds, and handlers would stack up when the same
        /// measure comes back.
        /// </summary>
        private void UpdateCurrentMeasure()
        {
            if (CurrentMeasure != null)
            {
                CurrentMeasure.PropertyChanged -= CurrentMeasure_PropertyChanged;
            }

            CurrentMeasure = resultService.CurrentResult;

            if (CurrentMeasure != null)
            {
                CurrentMeasure.PropertyChanged += CurrentMeasure_PropertyChanged;
            }

            UpdateResults();
        }

        private void UpdateResults()
        {
            // With no result, OverviewResults keeps its previous value and ReDraw is not raised.
            if (resultService.CurrentResult == null)
            {
                return;
            }

            var list = OverviewUtilities.BuildOverviewElementsList(resultService.CurrentResult);

            list.MeasurementMode = resultService.CurrentResult.TestRecord.Mode;

            OverviewResults = list;

            // The event is checked again inside the queued call, because every handler may be
            // removed before the main thread runs it.
            if (ReDraw != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReDraw?.Invoke();
                });
            }
        }
        #endregion update suface

        private void CurrentMeasure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MeasureCore.SelectedLinkElementCore))
            {
                UpdateResults();
            }
        }

        /// <summary>
        /// Example: posX 40 and half width 5 give the centre 40 and the edges 35 and 45 percent,
        /// each converted to a position and passed in that order.
        /// </summary>
        internal void SetSelectedElementPosition(double posX, double halfElementWidthPercentage)
        {
            if (resultService.CurrentResult != null)
            {
                var positions = new Tuple<double, double, double>(OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX),
                      OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX - halfElementWidthPercentage),
                      OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX + halfElementWidthPercentage));
                resultService.CurrentResult.TryToSelectSpecificElement(positions);
            }
        }
    }
}
