namespace Ralsanex.Fip.Images
{
    /// <summary>
    /// What a fibre image is drawn on: its size in pixels.
    /// </summary>
    public abstract class DrawingContextBase
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
