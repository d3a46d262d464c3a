/*
 * Draws a job's verdict mix as a horizontal stacked bar on a SkiaSharp canvas, reading percentages
 * from the JobStatusViewModel in its binding context. When that context changes, the view moves
 * its PropertyChanged handler from the old model to the new one. Every change on the model then
 * schedules a repaint on the UI thread. Each paint draws an outline, then the pass, fail and
 * unknown segments from left to right, using gray shades for remote jobs. When nothing has a
 * verdict but tests remain, it draws one full-width 0% segment instead.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

#nullable enable

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class StatusView : SKCanvasView
    {
        /// <summary>
        /// These colours are shared, writable statics, so changing one recolours every StatusView
        /// on its next paint.
        /// </summary>
        public static SKColor PassColor = new SKColor(0x00, 0xC8, 0x00);
        public static SKColor FailColor = new SKColor(0xC8, 0x00, 0x00);
        public static SKColor UnknownColor = new SKColor(0x56, 0x56, 0x56);
        public static SKColor WhiteColor = new SKColor(0xFF, 0xFF, 0xff);

        public static SKColor GrayPassColor = new SKColor(0x4D, 0x4D, 0x4D);
        public static SKColor GrayFailColor = new SKColor(0x80, 0x80, 0x80);
        public static SKColor GrayUnknownColor = new SKColor(0xBF, 0xBF, 0xBF);
        public static SKColor BlankColor = new SKColor(0xD9, 0xD9, 0xD9);

        JobStatusViewModel? viewModel;

        public StatusView()
        {
            PaintSurface += StatusView_PaintSurface;

            // These are canvas-pixel sizes. Only the constructor sets them, and it shrinks them on
            // Android tablets.
            StatusHeight = 60;
            TextSize = 30;
            StrokeWidth = 1;

            if (RunningDevice.Current.OsVersion == PlatformOS.Android && Device.Idiom == TargetIdiom.Tablet)
            {
                StatusHeight = 28;
                TextSize = 13;
            }
        }

        /// <summary>
        /// Each getter reads the current model and truncates to int, so 49.9 becomes 49. With no
        /// model, they all return 0.
        /// </summary>
        public int StatusPass => GetPercentage(x => x.PassVerdictPercentage);

        public int StatusFail => GetPercentage(x => x.FailVerdictPercentage);

        public int StatusUnKnown => GetPercentage(x => x.UnknownVerdictPercentage);

        public int RemainingTestCount => GetPercentage(x => x.RemaingTestCount);

        public int StatusUnDone => GetPercentage(x => x.UnDoneVerdictPercentage);

        public int StrokeWidth { get; private set; }

        public int StatusHeight { get; private set; }

        public int TextSize { get; private set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var newViewModel = (BindingContext as JobStatusViewModel);

            // Rebinding the same model returns early, so the handler is never attached twice.
            if (newViewModel == viewModel)
            {
                return;
            }

            if (viewModel != null)
            {
                // Detaching from the old model stops it from repainting this view after the
                // switch.
                viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            viewModel = newViewModel;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }

            // Repaints even when the new context is not a JobStatusViewModel, so the bar falls
            // back to the outline alone.
            ChangeUpdateCount();
        }

        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ChangeUpdateCount();
        }

        private void ChangeUpdateCount()
        {
            // PropertyChanged may arrive on any thread, so InvalidateSurface is queued to the UI
            // thread. Any property change repaints, not only the percentages.
            Device.BeginInvokeOnMainThread(() =>
            {
                InvalidateSurface();
            });
        }

        private void StatusView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;

            canvas.Clear(SKColors.Transparent);

            var totalWidth = e.Info.Width;
            var currentX = StrokeWidth;

            var rect = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.DarkGray,
                StrokeWidth = StrokeWidth
            };

            // Worked example at 300 px wide with stroke 1: the outline spans 298 px, and segments
            // share 297 px starting at x = 1. Shares of 50/30/20 % give 148, 89 and 59 px, leaving
            // 1 px unfilled because of integer truncation.
            totalWidth -= (StrokeWidth * 2);

            canvas.DrawRect(0, 0, totalWidth, StatusHeight, rect);

            totalWidth -= StrokeWidth;

            // Each condition tests the percentage first. With no model every getter returns 0, so
            // viewModel is never dereferenced.
            if (StatusPass != 0 && viewModel.JobCategory != JobCategory.Remote)
            {
                DrawStatusPart(StatusPass, totalWidth, canvas, PassColor, ref currentX);
            }
            else if (StatusPass != 0 && viewModel.JobCategory == JobCategory.Remote)
            {
                DrawStatusPart(StatusPass, totalWidth, canvas, GrayPassColor, ref currentX);
            }

            if (StatusFail != 0 && viewModel.JobCategory != JobCategory.Remote)
            {
                DrawStatusPart(StatusFail, totalWidth, canvas, FailColor, ref currentX);
            }
            else if (StatusFail != 0 && viewModel.JobCategory == JobCategory.Remote)
            {
                DrawStatusPart(StatusFail, totalWidth, canvas, GrayFailColor, ref currentX);
            }

            if (StatusUnKnown != 0 && viewModel.JobCategory != JobCategory.Remote)
            {
                DrawStatusPart(StatusUnKnown, totalWidth, canvas, UnknownColor, ref currentX);
            }
            else if (StatusUnKnown != 0 && viewModel.JobCategory == JobCategory.Remote)
            {
                DrawStatusPart(StatusUnKnown, totalWidth, canvas, GrayUnknownColor, ref currentX);
            }

            // StatusUnDone is used only here. Its share is never drawn, so it shows as the empty
            // area to the right of the coloured segments.
            if (StatusUnKnown.Equals(0) && StatusPass.Equals(0) && StatusFail.Equals(0) && StatusUnDone.Equals(0) && RemainingTestCount != 0 && viewModel.JobCategory != JobCategory.Remote)
            {
                // A status of 0 at full width paints the whole inner bar white with a black "0%"
                // label.
                DrawStatusPart(0, totalWidth, canvas, WhiteColor, true, true, ref currentX);

            }
            else
            {
                if (StatusUnKnown.Equals(0) && StatusPass.Equals(0) && StatusFail.Equals(0) && StatusUnDone.Equals(0) && RemainingTestCount != 0 && viewModel.JobCategory == JobCategory.Remote)
                {
                    DrawStatusPart(0, totalWidth, canvas, BlankColor, true, true, ref currentX);
                }
            }
        }

        private void DrawStatusPart(int status, int width, SKCanvas canvas, SKColor color, ref int currentX)
        {
            DrawStatusPart(status, width, canvas, color, false, false, ref currentX);
        }

        private void DrawStatusPart(int status, int width, SKCanvas canvas, SKColor color, bool useBlackText, bool useFullWidth, ref int currentX)
        {
            // Full-width parts ignore status and take 100% of the inner width.
            var widthStatus = StatusWidth(useFullWidth ? 100 : status, width);

            using (var barPaint = new SKPaint
            {
                Color = color
            })
            {
                using (var textPaint = new SKPaint
                {
                    Color = useBlackText ? SKColors.Black : SKColors.White,
                    IsAntialias = true,
                    IsStroke = false,
                    TextSize = TextSize,
                    TextAlign = SKTextAlign.Center
                })
                {
                    var rect = new SKRect(currentX, StrokeWidth, currentX + widthStatus, StatusHeight);

                    canvas.DrawRect(rect, barPaint);

                    // Labels appear only on segments of at least 7 %, plus the full-width 0% case.
                    if (status >= 7 || useFullWidth)
                    {
                        SKRect textBounds = default;
                        textPaint.MeasureText(status + "%", ref textBounds);
                        // The label is centred horizontally on the segment. Its baseline sits half
                        // the text height below the bar's middle; for example, a height of 60 and
                        // a text height of 22 give y = 41.
                        canvas.DrawText(status + "%", currentX + (widthStatus / 2), ((StatusHeight + textBounds.Height) / 2), textPaint);
                    }
                    // Advances the shared x so the next segment starts where this one ends.
                    currentX += widthStatus;
                }
            }
        }

        private int StatusWidth(int value, int width)
        {
            int widthStatus = 0;

            if (value != 0)
            {
                // Integer math truncates, so 297 * 33 / 100 = 98.
                widthStatus = width * value / 100;
            }

            return widthStatus;
        }

        private int GetPercentage(Func<JobStatusViewModel, double> func)
        {
            if (viewModel == null)
            {
                return 0;
            }

            return (int)func(viewModel);
        }
    }
}
