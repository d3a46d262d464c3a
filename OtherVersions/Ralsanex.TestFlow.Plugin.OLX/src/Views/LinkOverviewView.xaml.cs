/*
 * Draws a link overview strip with SkiaSharp and turns taps on it into selection requests on the
 * view model. The strip has a base line, a vertical marker for the selection and a circle for each
 * overview element. The view model's ReDraw event invalidates the canvas. The paint handler then
 * recomputes the scale, reloads the element list from the binding context, and draws the line, the
 * marker and the circles in that order. The touch handler relies on the scaleX, scaleY and
 * lineDiff values left by the latest paint.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Olx.Core.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkOverviewView
    {
        #region Private fields

        /// <summary>
        /// X positions are in a logical space 360 units wide; end minus start is 310, the same span
        /// the paint handler assigns to lineDiff.
        /// </summary>
        private const float lineStartXPosition = 25f;
        private const float lineEndXPosition = 335f;
        /// <summary>
        /// Logical Y values are multiplied by scaleY / scaleX before drawing, because the canvas is
        /// scaled uniformly by scaleX. With 720x80 pixels both scales are 2, so y 20 lands at 40
        /// pixels.
        /// </summary>
        private const float lineYPosition = 20f;
        private const float circleRadius = 7.5f;
        private const float whiteCircleRadius = 6.5f;
        private const float redSmallCircleRadius = 8.5f;
        private const float margin = 5f;

        /// <summary>
        /// These stay NaN until the first paint sets them.
        /// </summary>
        private float scaleX = float.NaN;
        private float scaleY = float.NaN;
        private float lineDiff = float.NaN;
        private int totalEvents;
        private LinkOverviewViewModel viewModel;
        private SKPoint pointPressed = SKPoint.Empty;
        private SKPoint pointReleased = SKPoint.Empty;
        private List<OverviewElement> elementList;
        /// <summary>
        /// Cleared at every paint and refilled by DrawEventCircles. Dictionary.Add throws if the
        /// same key is added twice within one paint.
        /// </summary>
        private Dictionary<OverviewElement, SKPoint> elementsAndPositions;
        private SKPaint linePaint;
        private SKPaint markingLinePaint;
        private SKPaint whiteCirclePaint;
        private SKPaint blackCirclePaint;
        private SKPaint grayCirclePaint;
        private SKPaint redSmallCirclePaint;

        #endregion

        #region Constructors

        /// <summary>
        /// ReDraw is subscribed before BindingContext is set, so the paint handler's cast of
        /// BindingContext finds this same view model.
        /// </summary>
        public LinkOverviewView()
        {
            InitializeComponent();
            InitializePaintSurfaces();
            viewModel = Factory.IocInstance.Get<LinkOverviewViewModel>();
            elementsAndPositions = new Dictionary<OverviewElement, SKPoint>();
            viewModel.ReDraw += ReDrawSurface;
            BindingContext = viewModel;
        }
        #endregion
        #region Private functions
        private void ReDrawSurface()
        {
            // Only requests a repaint; the drawing itself happens in OnCanvasViewPaintSurfaceLine.
            SkLinkOverviewCanvasView.InvalidateSurface();
        }

        private void InitializePaintSurfaces()
        {
            // The null checks make repeated calls reuse existing paints. DrawLinkOverviewLine
            // later changes linePaint's colour on every paint.
            if (linePaint == null)
            {
                linePaint = new SKPaint
                {
                    Color = new SKColor(75, 78, 81),
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };
            }
            if (markingLinePaint == null)
            {
                markingLinePaint = new SKPaint
                {
                    Color = new SKColor(0, 174, 239),
                    Style = SKPaintStyle.Fill,
                    StrokeCap = SKStrokeCap.Round,
                    StrokeWidth = 4,
                    IsAntialias = true,
                };
            }
            if (whiteCirclePaint == null)
            {
                whiteCirclePaint = new SKPaint
                {
                    Color = SKColors.White,
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };
            }
            if (blackCirclePaint == null)
            {
                blackCirclePaint = new SKPaint
                {
                    Color = new SKColor(75, 78, 81),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };
            }
            if (grayCirclePaint == null)
            {
                grayCirclePaint = new SKPaint
                {
                    Color = new SKColor(210, 210, 210),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    IsAntialias = true,
                };
            }
            if (redSmallCirclePaint == null)
            {
                redSmallCirclePaint = new SKPaint
                {
                    Color = new SKColor(200, 0, 0),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };
            }
        }

        private void DrawLinkOverviewLine(SKImageInfo info, SKCanvas canvas)
        {
            var point1 = new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX);
            var point2 = new SKPoint(lineEndXPosition, lineYPosition * scaleY / scaleX);
            // A null LinkLength counts as finite here, because IsFinite treats null as 0.
            if (viewModel.CurrentMeasure != null && viewModel.CurrentMeasure.OlmMeasurement != null && 
                IsFinite(viewModel.CurrentMeasure.OlmMeasurement.LinkLength))
            {
                // The line turns gray only when the results exist and hold at most one element. If
                // OverviewResults or its list is null, the dark colour is used.
                if (viewModel.OverviewResults != null && viewModel.OverviewResults.ElementList != null 
                                                      && viewModel.OverviewResults.ElementList.Count <= 1)
                {
                    linePaint.Color = new SKColor(210, 210, 210);
                }
                else
                {
                    linePaint.Color = new SKColor(75, 78, 81);
                }
            }
            else
            {
                linePaint.Color = new SKColor(210, 210, 210);
            }
            canvas.DrawLine(point1, point2, linePaint);
        }

        private void DrawMarkingLine(SKImageInfo info, SKCanvas canvas)
        {
            // Stays NaN when nothing is selected, which suppresses the marker below.
            float newX = float.NaN;
            if (viewModel.OverviewResults != null && viewModel.OverviewResults.SelectedItemIsBeforeLinkStart)
            {
                // Start link line position
                newX = 8.75f;
            }
            else if (viewModel.OverviewResults != null && viewModel.OverviewResults.SelectedItemIsAfterLinkStart)
            {
                // End link line position
                newX = 351.25F;
            }
            else if (totalEvents > 0 && elementList != null)
            {
                // Only the first selected element with a finite location is marked.
                foreach (OverviewElement element in elementList)
                {
                    if (IsFinite(element.LocationPercentage) && element.IsSelected)
                    {
                        // LocationPercentage is used as a fraction of the line: 0.5 gives 25 + 310
                        // * 0.5 = 180.
                        newX = (float)(lineStartXPosition + (lineDiff * element.LocationPercentage));
                        break;
                    }
                }
            }

            if (IsFinite(newX))
            {
                // The marker spans logical y 5 to 35 and crosses the base line at y 20.
                var point1 = new SKPoint(newX, (margin * scaleY / scaleX));
                var point2 = new SKPoint(newX, (35f * scaleY / scaleX));
                canvas.DrawLine(point1, point2, markingLinePaint);
            }
        }

        private void DrawEventCircles(SKImageInfo info, SKCanvas canvas)
        {
            // With no events, both ends get a white-filled gray ring to show an empty link.
            if (totalEvents == 0)
            {                
                canvas.DrawCircle(new SKPoint(lineStartXPosition, (lineYPosition) * scaleY / scaleX), whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                canvas.DrawCircle(new SKPoint(lineStartXPosition, (lineYPosition) * scaleY / scaleX), circleRadius * scaleY / scaleX, grayCirclePaint);
                canvas.DrawCircle(new SKPoint(lineStartXPosition + lineDiff, (lineYPosition) * scaleY / scaleX), whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                canvas.DrawCircle(new SKPoint(lineStartXPosition + lineDiff, (lineYPosition) * scaleY / scaleX), circleRadius * scaleY / scaleX, grayCirclePaint);
            }
            else if (totalEvents == 1 && elementList != null)
            {
                // With one event, a synthetic end element is added at the line's right end. Its
                // LocationPercentage of 100 is only a flag, since its point is given explicitly.
                elementsAndPositions.Add(elementList[0], new SKPoint(lineStartXPosition + lineDiff * (float)elementList[0].LocationPercentage, (lineYPosition) * scaleY / scaleX));
                elementsAndPositions.Add(new OverviewElement
                    {
                        LocationPercentage = 100,
                        IsSelected = false,
                        TestVerdict = TestVerdict.NotTested
                    }, 
                    new SKPoint(lineStartXPosition + lineDiff, (lineYPosition) * scaleY / scaleX));

                foreach (KeyValuePair<OverviewElement, SKPoint> item in elementsAndPositions)
                {
                    // A real element whose LocationPercentage is exactly 100 is also drawn as a
                    // gray end ring.
                    if (item.Key.LocationPercentage == 100)
                    {
                        canvas.DrawCircle(item.Value, whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                        canvas.DrawCircle(item.Value, circleRadius * scaleY / scaleX, grayCirclePaint);
                    }
                    else
                    {
                        if (item.Key.TestVerdict == TestVerdict.Failed)
                        {
                            // The red dot's radius is larger than the ring's, so a failed element
                            // shows as a solid red dot with no ring.
                            canvas.DrawCircle(item.Value, redSmallCircleRadius * scaleY / scaleX, redSmallCirclePaint);
                        }
                        else
                        {
                            canvas.DrawCircle(item.Value, whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                            canvas.DrawCircle(item.Value, circleRadius * scaleY / scaleX, blackCirclePaint);
                        }
                    }
                }
            }
            else if (elementList != null)
            {
                // totalEvents comes from elementList.Count in the paint handler, so the indexing
                // stays within the list.
                for (int i = 0; i < totalEvents; i++)
                {
                    elementsAndPositions.Add(elementList[i], new SKPoint(lineStartXPosition + lineDiff * (float)elementList[i].LocationPercentage, (lineYPosition) * scaleY / scaleX));
                }

                // Verdict not failed
                foreach (OverviewElement element in elementsAndPositions.Keys.Where(e => e.TestVerdict != TestVerdict.Failed))
                {
                    canvas.DrawCircle(elementsAndPositions[element], whiteCircleRadius * scaleY / scaleX, whiteCirclePaint);
                    canvas.DrawCircle(elementsAndPositions[element], circleRadius * scaleY / scaleX, blackCirclePaint);
                }

                // Verdict fail
                foreach (OverviewElement element in elementsAndPositions.Keys.Where(e => e.TestVerdict == TestVerdict.Failed || e.ShowAsFail))
                {
                    canvas.DrawCircle(elementsAndPositions[element], redSmallCircleRadius * scaleY / scaleX, redSmallCirclePaint);
                }            
            }
        }

        private void OnCanvasViewPaintSurfaceLine(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            // Clearing matters because the surface may retain earlier content between paints.
            canvas.Clear();

            // The logical canvas is 360 by 40. A 720-pixel width gives scaleX 2, and
            // canvas.Scale(scaleX) applies that factor to both axes.
            scaleX = (float)(info.Width / 360F);
            scaleY = (float)(info.Height / 40F);
            lineDiff = 310;
            canvas.Scale(scaleX);

            // Without this Clear, the Add calls in DrawEventCircles would hit keys left from the
            // previous paint.
            elementsAndPositions.Clear();
            LinkOverviewViewModel bindingContext = BindingContext as LinkOverviewViewModel;
            // When OverviewResults is null, elementList and totalEvents keep their values from the
            // previous paint.
            if (bindingContext.OverviewResults != null)
            {
                elementList = bindingContext.OverviewResults.ElementList;
                totalEvents = elementList?.Count ?? 0;
            }

            DrawLinkOverviewLine(info, canvas);
            DrawMarkingLine(info, canvas);
            DrawEventCircles(info, canvas);
        }

        private void OnTouchLinkEvent(object sender, SKTouchEventArgs e)
        {
            // SkiaSharp only delivers later touch actions, such as Released, for a touch whose
            // earlier events were marked handled.
            e.Handled = true;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    pointPressed = e.Location;
                    break;

                case SKTouchAction.Released:
                    pointReleased = e.Location;
                    // A press and release count as a tap when they differ horizontally by at most
                    // margin (5) in touch units; vertical movement is ignored.
                    if (IsNearlyEqual(pointReleased.X, pointPressed.X, margin))
                    {
                        var bindingContext = BindingContext as LinkOverviewViewModel;
                        // Converts the touch X into a fraction of the line. With scaleX 2, x 360
                        // becomes logical 180, and (180 - 25) / 310 gives 0.5.
                        double newPosition = (double)((e.Location.X / scaleX) - lineStartXPosition) / lineDiff;
                        // The hit tolerance is one circle radius as a line fraction. With scaleY /
                        // scaleX at 1, this is 7.5 / 310, about 0.024.
                        float marginLocation = (circleRadius * scaleY / scaleX) / lineDiff;
                        bindingContext.SetSelectedElementPosition(newPosition, marginLocation);

                        // Both points are reset only after a tap, so a drag leaves the old press
                        // point until the next Pressed.
                        pointPressed = pointReleased = SKPoint.Empty;
                    }
                    break;
            }
        }

        private static bool IsFinite(double? number)
        {
            // Null becomes 0, so a missing value is reported as finite.
            double checkNumber = number.GetValueOrDefault();
            return !double.IsInfinity(checkNumber) && !double.IsNaN(checkNumber);
        }

        private static bool IsNearlyEqual(float number1, float number2, float margin)
        {
            // Inclusive, so a difference equal to margin still counts as nearly equal.
            return Math.Abs(number1 - number2) <= margin;
        }

        #endregion
    }
}
