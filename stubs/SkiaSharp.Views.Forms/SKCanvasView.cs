// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: a Xamarin.Forms view that, as on Android, paints
// once it is laid out (gets a size) or InvalidateSurface is called, not when it is merely put in a
// parent: it makes a SkiaSharp raster surface of its size in pixels and raises PaintSurface with it
// on the UI thread. Touches reach it through ISKCanvasViewController.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public interface ISKCanvasViewController
    {
        void OnTouch(SKTouchEventArgs e);
    }

    public class SKCanvasView : View, ISKCanvasViewController
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        private bool _drawPending;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>Asks for a repaint; repeated calls before it runs give one paint.</summary>
        public void InvalidateSurface()
        {
            if (_drawPending)
            {
                return;
            }
            _drawPending = true;
            Device.BeginInvokeOnMainThread(Draw);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }

        void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
            {
                OnTouch(e);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>
        /// The surface has the laid-out size; a view the host has not laid out takes its requested
        /// size, and the screen's size where it requests none. One pixel per unit.
        /// </summary>
        private void Draw()
        {
            _drawPending = false;
            Size screen = Device.Info.ScaledScreenSize;
            int width = (int)Math.Round(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : screen.Width);
            int height = (int)Math.Round(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : screen.Height);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed = 1,
        Released = 3
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction type, SKPoint location)
        {
            ActionType = type;
            Location = location;
        }

        public SKTouchAction ActionType { get; }

        /// <summary>Where the touch is, in the canvas' pixels.</summary>
        public SKPoint Location { get; }

        /// <summary>Set by the handler to take the touch, so the later actions of it follow.</summary>
        public bool Handled { get; set; }
    }
}
