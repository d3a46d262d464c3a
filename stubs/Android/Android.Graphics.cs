// Stand-in for Android.Graphics of Mono.Android: colours, paint with text measuring, rectangles, a canvas that
// records its drawing, drawables, and PdfDocument, which writes a real PDF of the lines drawn on its pages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));

        public static implicit operator int(Color color) => color.ToArgb;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 12;

        /// <summary>
        /// The tight bounds of the text drawn at TextSize in a sans-serif face: advance widths by character class, and
        /// the height from the cap height, taller with ascenders and deeper with descenders.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            double width = 0;
            bool descender = false, ascender = false;
            for (int i = start; i < end; i++)
            {
                char c = text[i];
                width += char.IsWhiteSpace(c) ? 0.28 : "il.,:;'!|".IndexOf(c) >= 0 ? 0.25 : "mwMW".IndexOf(c) >= 0 ? 0.85 : char.IsUpper(c) ? 0.65 : 0.52;
                descender |= "gjpqy,".IndexOf(c) >= 0;
                ascender |= char.IsUpper(c) || char.IsDigit(c) || "bdfhklt".IndexOf(c) >= 0;
            }
            bounds.Left = 0;
            // Android measures the typeface's real glyphs; this estimate gives "Hi" at TextSize 12
            // a width of (0.65 + 0.25) × 12 = 10.8, so Right 11, Top -9 from 0.72 × 12 = 8.64, and
            // Bottom 0.
            bounds.Right = (int)Math.Ceiling(width * TextSize);
            bounds.Top = -(int)Math.Ceiling((ascender ? 0.72 : 0.53) * TextSize);
            bounds.Bottom = descender ? (int)Math.Ceiling(0.21 * TextSize) : 0;
        }
    }

    /// <summary>Records what is drawn, in page coordinates, as PDF path operators.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal readonly StringBuilder Content = new StringBuilder();
        readonly float height;
        float dx, dy;

        public Canvas(float height = 0)
        {
            this.height = height;
        }

        public void Translate(float x, float y)
        {
            dx += x;
            dy += y;
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            var c = paint.Color;
            // The y axis is flipped because PDF counts up from the page bottom; the paint's alpha
            // is dropped and a width under 1 is drawn as 1, whereas Android honours alpha and
            // draws width 0 as a one-pixel hairline.
            Content.AppendFormat(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} RG {3:0.##} w {4:0.##} {5:0.##} m {6:0.##} {7:0.##} l S\n",
                c.R / 255.0, c.G / 255.0, c.B / 255.0, Math.Max(paint.StrokeWidth, 1), startX + dx, height - (startY + dy), stopX + dx, height - (stopY + dy));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Tint { get; private set; }

        public void SetTint(int tintColor) => Tint = tintColor;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}

namespace Android.Graphics.Pdf
{
    /// <summary>A PDF made of the pages started and finished on it; WriteTo writes it as a PDF 1.4 file.</summary>
    public class PdfDocument : Java.Lang.Object
    {
        readonly List<Page> pages = new List<Page>();

        /// <summary>
        /// Nothing checks that the previous page was finished; Android throws if a page is started
        /// while another is still open.
        /// </summary>
        public Page StartPage(PageInfo pageInfo) => new Page(pageInfo);

        public void FinishPage(Page page) => pages.Add(page);

        /// <summary>
        /// Closing only empties the page list, so a later WriteTo writes a PDF with no pages,
        /// whereas Android throws once the document is closed.
        /// </summary>
        public void Close() => pages.Clear();

        public void WriteTo(Stream stream)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
            var kids = new StringBuilder();
            foreach (var page in pages)
            {
                string content = page.Canvas.Content.ToString();
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Length {0} >>\nstream\n{1}endstream", Encoding.ASCII.GetByteCount(content), content));
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Contents {2} 0 R >>", page.Info.PageWidth, page.Info.PageHeight, objects.Count));
                kids.Append(objects.Count).Append(" 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>";

            var output = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(output.ToString()));
                output.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(output.ToString());
            output.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                output.Append(offset.ToString("D10")).Append(" 00000 n \n");
            output.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Encoding.ASCII.GetBytes(output.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public class Page : Java.Lang.Object
        {
            internal Page(PageInfo info)
            {
                Info = info;
                Canvas = new Canvas(info.PageHeight);
            }

            public PageInfo Info { get; }

            public Canvas Canvas { get; }
        }

        public class PageInfo : Java.Lang.Object
        {
            public int PageWidth { get; private set; }
            public int PageHeight { get; private set; }
            public int PageNumber { get; private set; }
            public Rect ContentRect { get; private set; }

            public class Builder : Java.Lang.Object
            {
                readonly PageInfo info = new PageInfo();

                public Builder(int pageWidth, int pageHeight, int pageNumber)
                {
                    info.PageWidth = pageWidth;
                    info.PageHeight = pageHeight;
                    info.PageNumber = pageNumber;
                    info.ContentRect = new Rect(0, 0, pageWidth, pageHeight);
                }

                public Builder SetContentRect(Rect contentRect)
                {
                    info.ContentRect = contentRect;
                    return this;
                }

                public PageInfo Create() => info;
            }
        }
    }
}
