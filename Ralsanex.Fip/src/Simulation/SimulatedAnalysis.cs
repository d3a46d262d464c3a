// Stand-in for the analysis of a fibre end-face image: a plain rule over the captured image. The
// fibre is the bright disc around the image centre; dark spots inside it are imperfections, the
// long ones scratches, the others defects. The core zone tolerates none, the cladding zone up to
// CladdingLimit of each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.ViewModels.Services;
using SkiaSharp;

namespace Ralsanex.Fip.Simulation
{
    /// <summary>
    /// Analyse makes three passes over the pixels. It counts bright pixels to size the fibre, marks
    /// dark pixels inside that disc, and then groups them into spots that it sorts by shape and
    /// zone into four counts. Those counts become a core result and a cladding result.
    /// </summary>
    public class SimulatedAnalysis : IImageAnalysis
    {
        /// <summary>
        /// Threshold on the 0 to 255 luminance scale: a pixel at or above it is bright, one below
        /// it is dark.
        /// </summary>
        public const int BrightLevel = 100;
        public const int CladdingLimit = 5;
        /// <summary>
        /// Fraction of the fibre radius that forms the core zone.
        /// </summary>
        public const double CoreRatio = 0.2;

        public MeasureResult Analyse(string imagePath)
        {
            using (var bitmap = SKBitmap.Decode(imagePath))
            {
                // A null bitmap yields an error result with an empty zone array, not an exception.
                if (bitmap == null)
                    return new MeasureResult { AnalysisError = true, Zones = new ZoneResult[0] };

                var width = bitmap.Width;
                var height = bitmap.Height;
                // The disc is centred on the image, not on the bright area; an odd size gives a
                // half pixel, e.g. a width of 641 gives 320.5.
                var cx = width / 2.0;
                var cy = height / 2.0;

                // The fibre radius is that of a disc as large as the bright area.
                var bright = 0;
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        if (Luminance(bitmap.GetPixel(x, y)) >= BrightLevel)
                            bright++;

                // Converts area to the radius of an equal-area disc: 31416 bright pixels give
                // sqrt(31416/π) ≈ 100 px.
                var radius = Math.Sqrt(bright / Math.PI);
                // Fewer than 79 bright pixels make the radius less than 5, which is treated as no
                // fibre found.
                if (radius < 5)
                    return new MeasureResult { AnalysisError = true, Zones = new ZoneResult[0] };

                // Dark pixels that lie inside the fibre disc, gathered into spots.
                var dark = new bool[width, height];
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        dark[x, y] = Distance(x, y, cx, cy) <= radius && Luminance(bitmap.GetPixel(x, y)) < BrightLevel;

                var coreScratches = 0;
                var coreDefects = 0;
                var claddingScratches = 0;
                var claddingDefects = 0;
                foreach (var spot in FindSpots(dark, width, height))
                {
                    var minX = spot.Min(p => p.X);
                    var maxX = spot.Max(p => p.X);
                    var minY = spot.Min(p => p.Y);
                    var maxY = spot.Max(p => p.Y);
                    // Bounding-box sides in pixels; the +1 makes a single pixel 1 by 1.
                    var longSide = Math.Max(maxX - minX, maxY - minY) + 1;
                    var shortSide = Math.Min(maxX - minX, maxY - minY) + 1;
                    // A spot is a scratch when its box is at least 6 long and at least three times
                    // as long as it is wide. A 10 by 3 box qualifies and an 8 by 3 box does not. A
                    // diagonal line has a square box, so it counts as a defect.
                    var isScratch = longSide >= 6 && longSide >= 3 * shortSide;
                    // One pixel within the core radius puts the whole spot in the core, even if
                    // most of it lies in the cladding.
                    var inCore = spot.Any(p => Distance(p.X, p.Y, cx, cy) <= radius * CoreRatio);

                    if (inCore)
                    {
                        if (isScratch) coreScratches++; else coreDefects++;
                    }
                    else
                    {
                        if (isScratch) claddingScratches++; else claddingDefects++;
                    }
                }

                // Invariant formatting rounded to whole pixels: a radius of 100 gives "0 - 20 px"
                // and "20 - 100 px".
                var coreSize = string.Format(CultureInfo.InvariantCulture, "0 - {0:0} px", radius * CoreRatio);
                var claddingSize = string.Format(CultureInfo.InvariantCulture, "{0:0} - {1:0} px", radius * CoreRatio, radius);
                return new MeasureResult
                {
                    Zones = new[]
                    {
                        Zone("Core", "A", coreSize, coreScratches, coreDefects, 0),
                        Zone("Cladding", "B", claddingSize, claddingScratches, claddingDefects, CladdingLimit)
                    }
                };
            }
        }

        private static ZoneResult Zone(string name, string abreviatedName, string sizes, int scratches, int defects, int limit)
        {
            return new ZoneResult
            {
                Name = name,
                AbreviatedName = abreviatedName,
                ZoneSizes = sizes,
                IsScratchesAnalysisActive = true,
                IsDefectsAnalysisActive = true,
                Scratches = new[] { Imperfection(scratches, limit) },
                Defects = new[] { Imperfection(defects, limit) }
            };
        }

        /// <summary>
        /// Pass is count &lt;= limit, so with the cladding limit of 5, five spots pass and six
        /// fail; Threshold shows the limit as text.
        /// </summary>
        private static ImperfectionResult Imperfection(int count, int limit)
        {
            return new ImperfectionResult
            {
                Criterion = "Any size",
                Threshold = limit.ToString(CultureInfo.InvariantCulture),
                Count = count,
                Pass = count <= limit
            };
        }

        /// <summary>
        /// Flood fill with an explicit stack over the four side neighbours, so diagonally touching
        /// pixels form separate spots. A pixel is marked seen when it is pushed, so it never joins
        /// a spot twice. Spots are yielded lazily in scan order.
        /// </summary>
        private static IEnumerable<List<SKPointI>> FindSpots(bool[,] dark, int width, int height)
        {
            var seen = new bool[width, height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    if (!dark[x, y] || seen[x, y])
                        continue;

                    var spot = new List<SKPointI>();
                    var stack = new Stack<SKPointI>();
                    stack.Push(new SKPointI(x, y));
                    seen[x, y] = true;
                    while (stack.Count > 0)
                    {
                        var p = stack.Pop();
                        spot.Add(p);
                        foreach (var n in new[] { new SKPointI(p.X + 1, p.Y), new SKPointI(p.X - 1, p.Y), new SKPointI(p.X, p.Y + 1), new SKPointI(p.X, p.Y - 1) })
                        {
                            // Bounds are checked before indexing, because neighbours of edge
                            // pixels fall outside the arrays.
                            if (n.X < 0 || n.Y < 0 || n.X >= width || n.Y >= height || seen[n.X, n.Y] || !dark[n.X, n.Y])
                                continue;

                            seen[n.X, n.Y] = true;
                            stack.Push(n);
                        }
                    }

                    yield return spot;
                }
            }
        }

        private static double Distance(double x, double y, double cx, double cy)
        {
            return Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
        }

        private static int Luminance(SKColor color)
        {
            // Integer weighted sum of the channels with weights adding up to 1000, so white gives
            // 255 and the division truncates.
            return (color.Red * 299 + color.Green * 587 + color.Blue * 114) / 1000;
        }
    }
}
