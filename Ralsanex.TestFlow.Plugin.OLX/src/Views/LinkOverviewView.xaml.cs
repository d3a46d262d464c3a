/*
 * Draws a horizontal link overview on a SkiaSharp canvas and turns taps on it back into a
 * selection on the view model. The view model comes from the IoC factory and serves as binding
 * context. Its ReDraw event invalidates the canvas. Each paint pass clears and scales the canvas,
 * reads the element list from the view model, then draws the base line, the selection marker and
 * the event circles in that order. Drawing uses a logical space 360 units wide and 40 high, with
 * the line running from x 25 to 335. A release within 5 units horizontally of its press is
 * converted to a fraction along the line and handed to the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1009:ClosingParenthesisMustBeSpacedCorrectly", Justification = "NetCore Namespace")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkOverviewView : ContentView
    {
        /// <summary>
        /// The line's logical x range is 25 to 335, so its length of 310 is the value later stored
        /// in lineDiff.
        /// </summary>
        private const float lineStartXPosition = 25;
        private const float lineEndXPosition = 335;
        private const float lineYPosition = 20;
        /// <summary>
        /// With the 2-unit stroke of the ring paints, this ring's outline reaches 8.5, the same as
        /// redSmallCircleRadius, so a red dot drawn over a ring covers it completely.
        /// </summary>
        private const float circleRadius = 7.5f;
        private const float whiteCircleRadius = 6.5f;
        private const float redSmallCircleRadius = 8.5f;
        /// <summary>
        /// Largest horizontal distance between press and release for the release to count as a tap.
        /// </summary>
        private const float margin = 5f;
        /// <summary>
        /// Copied from the view model on each paint; kept at the previous values when
        /// OverviewResults is null.
        /// </summary>
        private int totalEvents;
        /// <summary>
        /// NaN until the first paint pass computes them from the surface size.
        /// </summary>
        private float scaleX = float.NaN;
        private float scaleY = float.NaN;
        private float lineDiff = float.NaN;
        private LinkOverviewViewModel viewModel;
        private List<OverviewElement> elementList;
        /// <summary>
        /// Rebuilt on every paint; maps each drawn element to its circle centre in logical units.
        /// </summary>
        private Dictionary<OverviewElement, SKPoint> elementsAndPositions;
        private SKPoint pointPressed = SKPoint.Empty;
        private SKPoint pointReleased = SKPoint.Empty;

        private SKPaint linePaint;
        private SKPaint markingLinePaint;
        private SKPaint whiteCirclePaint;
        private SKPaint blackCirclePaint;
        private SKPaint grayCirclePaint;
        private SKPaint redSmallCirclePaint;

        public LinkOverviewView()
        {
            InitializeComponent();
            InitializePaintSurfaces();
            viewModel = Factory
                .IocInstance
                .Get<LinkOverviewViewModel>();

            elementsAndPositions = new Dictionary<OverviewElement, SKPoint>();

            // A ReDraw from the view model invalidates the canvas, which leads to a new
            // OnCanvasViewPaintSurfaceLine pass.
            viewModel.ReDraw += ReDrawSurface;
            BindingContext = viewModel;
        }

        private void ReDrawSurface() => SkLinkOverviewCanvasView.InvalidateSurface();

        private void InitializePaintSurfaces()
        {
            // Each paint is created only once, so calling this again keeps the existing instances;
            // linePaint's colour is overwritten on every line draw.
            if (linePaint == null)
                linePaint = new SKPaint
                {
                    Color = new SKColor(75, 78, 81),
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };

            if (markingLinePaint == null)
                markingLinePaint = new SKPaint
                {
                    Color = new SKColor(0, 174, 239),
                    Style = SKPaintStyle.Fill,
                    StrokeCap = SKStrokeCap.Round,
                    StrokeWidth = 4,
                    IsAntialias = true,
                };

            if (whiteCirclePaint == null)
                whiteCirclePaint = new SKPaint
                {
                    Color = SKColors.White,
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };

            if (blackCirclePaint == null)
                blackCirclePaint = new SKPaint
                {
                    Color = new SKColor(75, 78, 81),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };

            if (grayCirclePaint == null)
                grayCirclePaint = new SKPaint
                {
                    Color = new SKColor(210, 210, 210),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };

            if (redSmallCirclePaint == null)
                redSmallCirclePaint = new SKPaint
                {
                    Color = new SKColor(200, 0, 0),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };
        }

        private void DrawLinkOverviewLine(SKImageInfo info, SKCanvas canvas)
        {
            // Y values are multiplied by scaleY / scaleX because the canvas is scaled uniformly by
            // scaleX, so 20 ends up at 20 * scaleY pixels, the middle of a 40-unit band; a 720 x
            // 120 surface gives scaleX 2, scaleY 3, logical y 30, pixel y 60.
            SKPoint lineStartPoint = new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX);
            SKPoint lineEndPoint = new SKPoint(lineEndXPosition, lineYPosition * scaleY / scaleX);

            // The line is dark only with a finite link length and an element list that is null or
            // has two or more entries; otherwise it is grey. IsFinite maps a null length to 0, so
            // a null length passes this check.
            if (viewModel.CurrentMeasure != null &&
                viewModel.CurrentMeasure.OlmMeasurement != null &&
                IsFinite(viewModel.CurrentMeasure.OlmMeasurement.LinkLength))
            {
                if (viewModel.OverviewResults != null &&
                    viewModel.OverviewResults.ElementList != null &&
                    viewModel.OverviewResults.ElementList.Count <= 1)
                    linePaint.Color = new SKColor(210, 210, 210);
                else
                    linePaint.Color = new SKColor(75, 78, 81);
            }
            else
                linePaint.Color = new SKColor(210, 210, 210);

            canvas.DrawLine(lineStartPoint, lineEndPoint, linePaint);
        }

        private void DrawMarkingLine(SKImageInfo info, SKCanvas canvas)
        {
            float positionMarkingAt = float.NaN;

            // Markers for before and after the link sit at 8.75 and 351.25, 16.25 units outside
            // the line ends. Otherwise the first selected element with a finite location sets x =
            // 25 + 310 * location, so 0.5 gives 180. With no match the value stays NaN and no
            // marker is drawn.
            if (viewModel.OverviewResults != null && viewModel.OverviewResults.SelectedItemIsBeforeLinkStart)
                positionMarkingAt = 8.75f;
            else if (viewModel.OverviewResults != null && viewModel.OverviewResults.SelectedItemIsAfterLinkStart)
               positionMarkingAt = 351.25f;
            else if (totalEvents > 0 && elementList != null)
            {
                foreach (OverviewElement element in elementList)
                {
                    if (IsFinite(element.LocationPercentage) && element.IsSelected)
                    {
                        positionMarkingAt = (float)(lineStartXPosition + (lineDiff * element.LocationPercentage));
                        break;
                    }
                }
            }

            if (IsFinite(positionMarkingAt))
            {
                // The marker spans logical heights 5 to 35 of the 40-unit band, across the line at
                // 20.
                SKPoint start = new SKPoint(positionMarkingAt, (lineYPosition - 15f) * scaleY / scaleX);
                SKPoint end = new SKPoint(positionMarkingAt, (lineYPosition + 15f) * scaleY / scaleX);
                canvas.DrawLine(start, end, markingLinePaint);
            }
        }

        private void DrawEventCircles(SKImageInfo info, SKCanvas canvas)
        {
            // With no events, both line ends get grey hollow circles; the white fill is drawn
            // first so the ring stays visible on top.
            if (totalEvents == 0)
            {
                canvas.DrawCircle(new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX), whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                canvas.DrawCircle(new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX), circleRadius * scaleY / scaleX, grayCirclePaint);

                canvas.DrawCircle(new SKPoint(lineStartXPosition + lineDiff, lineYPosition * scaleY / scaleX), whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                canvas.DrawCircle(new SKPoint(lineStartXPosition + lineDiff, lineYPosition * scaleY / scaleX), circleRadius * scaleY / scaleX, grayCirclePaint);
                return;
            }

            // A single event gets a synthetic end element at LocationPercentage 100, placed
            // directly at the line end; that value then selects the grey style in the loop below,
            // as it would for a real element at 100.
            if (totalEvents == 1 && elementList != null)
            {
                // Location acts as a fraction: 0 maps to x 25 and 1 maps to x 335.
                elementsAndPositions.Add(elementList[0], new SKPoint(lineStartXPosition + (lineDiff * (float)elementList[0].LocationPercentage), lineYPosition * scaleY / scaleX));
                elementsAndPositions.Add(new OverviewElement { LocationPercentage = 100, IsSelected = false, TestVerdict = TestVerdict.None }, new SKPoint(lineStartXPosition + lineDiff, lineYPosition * scaleY / scaleX));

                foreach (KeyValuePair<OverviewElement, SKPoint> elementeSet in elementsAndPositions)
                {
                    if (elementeSet.Key.LocationPercentage == 100)
                    {
                        canvas.DrawCircle(elementeSet.Value, whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                        canvas.DrawCircle(elementeSet.Value, circleRadius * scaleY / scaleX, grayCirclePaint);
                    }
                    else if (elementeSet.Key.TestVerdict == TestVerdict.Fail)
                        canvas.DrawCircle(elementeSet.Value, redSmallCircleRadius * scaleY / scaleX, redSmallCirclePaint);
                    else
                    {
                        canvas.DrawCircle(elementeSet.Value, whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                        canvas.DrawCircle(elementeSet.Value, circleRadius * scaleY / scaleX, blackCirclePaint);
                    }
                }
            }
            else
            {
                if (elementList != null)
                {
                    // totalEvents equals the list's Count as read in the current paint pass.
                    for (int h = 0; h < totalEvents; h++)
                        elementsAndPositions.Add(elementList[h], new SKPoint(lineStartXPosition + (lineDiff * (float)elementList[h].LocationPercentage), lineYPosition * scaleY / scaleX));

                    // Normal circles are drawn first and fail dots afterwards, so red dots paint
                    // over rings; an element with ShowAsFail but a non-fail verdict gets a ring
                    // and then a red dot on top.
                    IEnumerable<OverviewElement> normalElements = elementsAndPositions.Keys.Where(e => e.TestVerdict != TestVerdict.Fail);
                    foreach (OverviewElement normalElement in normalElements)
                    {
                        canvas.DrawCircle(elementsAndPositions[normalElement], whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                        canvas.DrawCircle(elementsAndPositions[normalElement], circleRadius * scaleY / scaleX, blackCirclePaint);
                    }

                    IEnumerable<OverviewElement> failElements = elementsAndPositions.Keys.Where(e => e.TestVerdict == TestVerdict.Fail || e.ShowAsFail);
                    foreach (OverviewElement failElement in failElements)
                        canvas.DrawCircle(elementsAndPositions[failElement], redSmallCircleRadius * scaleY / scaleX, redSmallCirclePaint);
                 }
            }
        }

        private void OnCanvasViewPaintSurfaceLine(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            var canvas = args.Surface.Canvas;

            // Clearing comes before scaling so the whole surface is wiped.
            canvas.Clear();

            scaleX = info.Width / 360f;
            scaleY = info.Height / 40f;
            // 335 - 25, the line length in logical units.
            lineDiff = 310;

            // Uniform scaling keeps circles round; vertical placement is compensated separately
            // through scaleY / scaleX.
            canvas.Scale(scaleX);

            // Dictionary.Add throws for a key that is already present, so entries from the
            // previous pass must go before the same elements are added again.
            elementsAndPositions.Clear();

            LinkOverviewViewModel viewModel = BindingContext as LinkOverviewViewModel;

            if (viewModel.OverviewResults != null)
            {
                elementList = viewModel.OverviewResults.ElementList;
                totalEvents = elementList?.Count ?? 0;
            }

            // Later draws paint over earlier ones, so the marker lies above the line and the
            // circles above both.
            DrawLinkOverviewLine(info, canvas);
            DrawMarkingLine(info, canvas);
            DrawEventCircles(info, canvas);
        }

        private void OnTouchLinkEvent(object sender, SKTouchEventArgs e)
        {
            // Marking the event handled lets the canvas keep reporting later actions such as
            // Released.
            e.Handled = true;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    pointPressed = e.Location;
                    break;
                case SKTouchAction.Released:
                    {
                        SKPoint pointLocationOnRelease = e.Location;

                        // Only X is compared, so a purely vertical drag still counts as a tap.
                        if (IsNearlyEqual(pointLocationOnRelease.X, pointPressed.X, margin))
                        {
                            LinkOverviewViewModel linkOverviewViewModel = BindingContext as LinkOverviewViewModel;
                            // Pixel x over scaleX gives logical x; minus 25 and divided by 310
                            // gives the fraction along the line. On a 720-wide surface (scaleX 2),
                            // a tap at pixel 360 gives (180 - 25) / 310 = 0.5.
                            double recalculatedMatchingWithCursor = (double)((e.Location.X / scaleX) - lineStartXPosition) / lineDiff;
                            // Tolerance is the ring radius as a fraction of the line length, 7.5 /
                            // 310 ≈ 0.024 when both scales are equal.
                            float recalculatedRange = (circleRadius * scaleY / scaleX) / lineDiff;

                            linkOverviewViewModel.SetSelectedElementPosition(recalculatedMatchingWithCursor, recalculatedRange);

                            // Resets the stored press to SKPoint.Empty, at x 0.
                            pointPressed = pointLocationOnRelease = SKPoint.Empty;
                        }

                        break;
                    }
            }
        }

        private static bool IsFinite(double? number)
        {
            // Null becomes 0 and therefore counts as finite.
            double value = number ?? default;

            return !double.IsInfinity(value) && !double.IsNaN(value);
        }

        /// <summary>
        /// The bound is inclusive, so a difference of exactly margin still matches.
        /// </summary>
        private static bool IsNearlyEqual(float number1, float number2, float margin) => Math.Abs(number1 - number2) <= margin;
    }
}
