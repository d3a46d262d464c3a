/*
 * Keeps an overview model of the current measurement up to date and asks the view to redraw when
 * that model changes. The constructor loads the current result and then follows
 * OnCurrentMeasureUpdated messages. Between those messages it listens to the current measure's
 * PropertyChanged and rebuilds only when the selected link element changes. Taps come back through
 * SetSelectedElementPosition. It converts a horizontal percentage into three positions and asks
 * the current result to select an element there.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class LinkOverviewViewModel : Base.BaseViewModel
    {
        #region FIELDS

        private readonly Services.IOffJobResultService resultService;

        #endregion

        #region PROPERTIES

        public OverviewResults OverviewResults
        {
            get => Get<OverviewResults>();
            private set => Set(value);
        }

        public MeasureCore CurrentMeasure { get => Get<MeasureCore>(); private set => Set(value); }

        #endregion

        #region DELEGATES

        public delegate void RedrawSurface();
        /// <summary>
        /// Raised on the main thread after OverviewResults is replaced, so the drawing surface can
        /// repaint.
        /// </summary>
        public event RedrawSurface ReDraw;

        #endregion

        #region CONSTRUCTOR

        public LinkOverviewViewModel(Services.IOffJobResultService resultService, IMessageHub messageHub)
            : base(messageHub)
        {
            this.resultService = resultService;
            // Loads before subscribing, so OverviewResults is filled if a result already exists.
            UpdateCurrentMeasure();

            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
        }

        #endregion

        #region EVENT HANDLERS

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
           UpdateCurrentMeasure();
        }

        private void ResultsService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Services.IOffJobResultService.CurrentResult):
                    UpdateCurrentMeasure();
                    break;
            }
        }

        #endregion

        #region OTHER METHODS

        private void UpdateCurrentMeasure()
        {
            // Detaches from the previous measure before switching. Its selection changes then stop
            // rebuilding this overview, and setting the same measure again does not attach the
            // handler twice.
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
            // With no result, OverviewResults keeps its previous value and no redraw is requested.
            if (resultService.CurrentResult == null)
            {
                return;
            }

            var listResults = OverviewUtilities.BuildOverviewElementsList(resultService.CurrentResult);
            listResults.MeasurementMode = resultService.CurrentResult.TestRecord.Mode;

            OverviewResults = listResults;

            // The outer check skips queueing when nothing listens. The null-conditional call
            // inside covers a listener that detaches before the queued action runs.
            if (ReDraw != null) 
                Device.BeginInvokeOnMainThread(() => ReDraw?.Invoke());
        }

        private void CurrentMeasure_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a change of the selected link element rebuilds the overview. Other property
                // changes on the measure are ignored.
                case nameof(MeasureCore.SelectedLinkElementCore):
                    UpdateResults();
                    break;
            }
        }

        /// <summary>
        /// posX and the half width are percentages. For example, posX 50 with half width 5 converts
        /// 50, 45 and 55: the centre, left edge and right edge of the tapped element.
        /// </summary>
        internal void SetSelectedElementPosition(double posX, double halfElementWidthPercentage)
        {
            if (resultService.CurrentResult != null)
            {
                var xValueInPercentage = new Tuple<double, double, double>(
                     OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX)
                    ,OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX - halfElementWidthPercentage)
                    ,OverviewUtilities.ConvertPercentageToPosition(resultService.CurrentResult, posX + halfElementWidthPercentage)
                    );

                resultService.CurrentResult.TryToSelectSpecificElement(xValueInPercentage);
            }
        }

        #endregion
    }
}
