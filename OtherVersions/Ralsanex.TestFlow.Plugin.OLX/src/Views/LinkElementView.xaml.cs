/*
 * Draws a link strip on a SkiaSharp canvas: a rounded square at the left and/or right edge, each
 * joined by a horizontal line toward the centre. The view model, taken from the IoC container,
 * supplies the flags that choose the sides and raises ReDraw, which invalidates the canvas and so
 * runs the paint handler. The handler sets the scale fields that both drawing helpers read.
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

		#region ConstAttributes

		const float squareSide = 54; // width & height of square in Pixel-Units
		const float squareStartPrevious = 00;
		const float squareStartNext = 360;
		const float cornerRadius = 15; // cornerRadius of square in Pixel-Units
		const float lineEndPrevious = 170;
		const float lineStartNext = 190;
		const float lineYPosition = 35;  // y-position of link lines

		#endregion

		#region MembersAndProperties

		readonly float strokeWidth;

		/// <summary>
		/// These are NaN until the first paint. The paint handler sets them before either draw
		/// helper uses them.
		/// </summary>
		float scaleX = float.NaN;
		float scaleY = float.NaN;

		SKPaint linePaint;
		SKPaint squarePaint;

		#endregion

		#region Constructor

		public LinkElementView()
		{
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
				strokeWidth = 4;
			else
				strokeWidth = 2;

			// The paints read strokeWidth when they are created, so this call must follow the
			// idiom check.
			InitializePaintSurfaces();

			viewModel = Factory.IocInstance.Get<LinkElementViewModel>();
			viewModel.ReDraw += ReDrawSurface;

			BindingContext = viewModel;
		}

		#endregion

		#region EventBroadcast

		void ReDrawSurface()
		{
			SkiaLinkElementCanvasView.InvalidateSurface();
		}

		#endregion

		#region InitializePaintSurfaces

		private void InitializePaintSurfaces()
		{
			if (linePaint == null)
			{
				linePaint = new SKPaint { Color = new SKColor(210, 210, 210), Style = SKPaintStyle.Fill, StrokeWidth = strokeWidth, IsAntialias = true };
			}
			if (squarePaint == null)
			{
				squarePaint = new SKPaint { Color = new SKColor(153, 153, 153), Style = SKPaintStyle.Stroke, StrokeWidth = strokeWidth/2, IsAntialias = true };
			}
		}

		#endregion

		#region MemberMethods

		private void DrawLinkElementSquare(SKPoint skPoint, SKCanvas canvas)
		{
			SKRect squareGrey = new SKRect
			{
				Size = new SKSize(squareSide * scaleY / scaleX, squareSide * scaleY / scaleX),
				Location = skPoint
			};

			canvas.DrawRoundRect(
				squareGrey,
				cornerRadius * scaleY / scaleX,
				cornerRadius * scaleY / scaleX,
				squarePaint);
		}

		private void DrawLinkElementLine(float lineStartXPosition, float lineEndXPosition, SKCanvas canvas)
		{
			SKPoint startPoint = new SKPoint(lineStartXPosition, lineYPosition * scaleY / scaleX);
			SKPoint endPoint = new SKPoint(lineEndXPosition, lineYPosition * scaleY / scaleX);

			canvas.DrawLine(startPoint, endPoint, linePaint);
		}

		#endregion

		#region EventHandler

		void OnCanvasViewPaintLineAndSquare(object sender, SKPaintSurfaceEventArgs args)
		{
			if (viewModel == null)
			{
				return;
			}
			SKImageInfo info = args.Info;
			SKCanvas canvas = args.Surface.Canvas;
			canvas.Clear();

			// The canvas is scaled evenly by scaleX, which makes the drawing 360 units wide.
			// Vertical sizes are multiplied by scaleY/scaleX so they follow the height. At 720x70
			// pixels, scaleX is 2 and scaleY is 1, so a 54-unit side becomes 27 units, which is 54
			// pixels.
			scaleX = info.Width / squareStartNext;
			scaleY = info.Height / 70f;
			canvas.Scale(scaleX);

			if (viewModel.IsPreviousElementAvailable)
			{
				// The square spans -0.25 to 0.75 of its side, so a quarter is cut off at the left
				// edge and the line starts at its right edge. The line is drawn first so the
				// square's outline lies over its end.
				SKPoint greySquarePoint = new SKPoint(squareStartPrevious - squareSide * (scaleY / scaleX) * .25f, 8 * scaleY / scaleX);
				float lineStartXPosition = (squareStartPrevious) + (squareSide * (scaleY / scaleX) * .75f);

				DrawLinkElementLine(lineStartXPosition, lineEndPrevious, canvas);
				DrawLinkElementSquare(greySquarePoint, canvas);
			}

			if (viewModel.IsNextElementAvailable)
			{
				// Mirrors the left case: a quarter of the square lies past x = 360, and the line
				// ends at its left edge.
				SKPoint greySquarePoint = new SKPoint((squareStartNext) - squareSide * (scaleY / scaleX) * .75f, 8 * scaleY / scaleX);
				float lineEndXPosition = squareStartNext - (squareSide * (scaleY / scaleX) * .75f);

				DrawLinkElementLine(lineStartNext, lineEndXPosition, canvas);
				DrawLinkElementSquare(greySquarePoint, canvas);
			}
		}

		#endregion

	}
}
