/*
 * Draws a connector on a Skia canvas: a grey line ending in a rounded square cut off at the left
 * edge when a previous element is available, and another at the right edge when a next one is. The
 * view model's ReDraw event invalidates the canvas, and the paint handler reads its two
 * availability flags. It also sets the scale factors that both drawing helpers read.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkElementView : ContentView
    {
        private LinkElementViewModel viewModel;
        /// <summary>
        /// NaN until the first paint; the paint handler assigns both before either drawing helper
        /// runs.
        /// </summary>
        private float scaleX = float.NaN, scaleY = float.NaN;
        private const float squareSide = 54;
        private const float squareStartPrevious = 0;
        private const float squareStartNext = 360;
        private const float cornerRadius = 15f;
        private const float lineEndPrevious = 170;
        private const float lineStartNext = 190;
        private const float lineYPosition = 35;
        private readonly float strokeWidth;
        private SKPaint linePaint;
        private SKPaint squarePaint;

        public LinkElementView()
        {
            InitializeComponent();
            if (Device.Idiom == TargetIdiom.Phone)
                strokeWidth = 4;
            else
                strokeWidth = 2;
            // Must follow the strokeWidth assignment, since both paints take their stroke width
            // from it.
            InitializePaintSurfaces();
            viewModel = Factory.IocInstance.Get<LinkElementViewModel>();
            viewModel.ReDraw += ReDrawSurface;
            BindingContext = viewModel;
        }

        private void ReDrawSurface()
        {
            SkiaLinkElementCanvasView.InvalidateSurface();
        }

        private void InitializePaintSurfaces()
        {
            if (linePaint is null)
            {
                linePaint = new SKPaint
                {
                    Color = new SKColor(210, 210, 210),
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = strokeWidth,
                    IsAntialias = true
                };
            }

            if (squarePaint is null)
            {
                squarePaint = new SKPaint
                {
                    Color = new SKColor(153, 153, 153),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = strokeWidth / 2,
                    IsAntialias = true
                };
            }
        }

        private void DrawLinkElementSquare(SKPoint skPoint, SKCanvas canvas)
        {
            var rect = new SKRect
            {
                Size = new SKSize(squareSide * scaleY / scaleX, squareSide * scaleY / scaleX),
                Location = skPoint
            };
            canvas.DrawRoundRect(rect, cornerRadius * scaleY / scaleX, cornerRadius * scaleY / scaleX, squarePaint);
        }

        private void DrawLinkElementLine(float lineStartXPosition, float lineEndXPosition, SKCanvas canvas)
        {
            var startPoint = new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX);
            var endPoint = new SKPoint(lineEndXPosition, lineYPosition * scaleY / scaleX);
            canvas.DrawLine(startPoint, endPoint, linePaint);
        }

        private void OnCanvasViewPaintLineAndSquare(object sender, SKPaintSurfaceEventArgs args)
        {
            if (viewModel is null)
                return;
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            canvas.Clear();

            // X coordinates use a space 360 units wide. canvas.Scale applies scaleX to both axes,
            // so y values are multiplied by scaleY/scaleX to map onto a height of 70 units.
            scaleX = info.Width / squareStartNext;
            scaleY = (float)info.Height / 70;
            canvas.Scale(scaleX);

            if (viewModel.IsPreviousElementAvailable)
            {
                // The square starts a quarter side left of 0, so that quarter is clipped. Its top
                // at 8 with side 54 out of 70 centres it on y 35, the line's height.
                var squarePointPrevious = new SKPoint(squareStartPrevious - squareSide * (scaleY / scaleX) * 0.25f,
                    8 * scaleY / scaleX);
                var lineEndXPositionPrevious = squareStartPrevious + squareSide * (scaleY / scaleX) * 0.75f;
                // The line starts at the square's right edge, 0.75 side, and is drawn first so the
                // square's outline lies over its end.
                DrawLinkElementLine(lineEndXPositionPrevious, lineEndPrevious, canvas);
                DrawLinkElementSquare(squarePointPrevious, canvas);
            }

            if (viewModel.IsNextElementAvailable)
            {
                var squarePointNext =
                    new SKPoint(squareStartNext - squareSide * (scaleY / scaleX) * 0.75f, 8 * scaleY / scaleX);
                var lineEndXPositionNext = squareStartNext - squareSide * (scaleY / scaleX) * 0.75f;
                DrawLinkElementLine(lineStartNext, lineEndXPositionNext, canvas);
                DrawLinkElementSquare(squarePointNext, canvas);
            }
        }
    }
}
