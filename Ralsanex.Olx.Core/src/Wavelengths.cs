using System;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// Static class containg some usefull method to work with wavelength.
    /// </summary>
    public static class Wavelengths
    {
        /// <summary>
        /// Wavelength considered the most interesting for measurement.
        /// </summary>
        public const double MOST_INTERESTING_WAVELENGTH = 1550e-9; //nm

        /// <summary>
        /// Gets the closest wavelength value from an array of wavelengths.
        /// </summary>
        /// <param name="mostInterestingWavelength">Desired wavelength.</param>
        /// <param name="wavelengths">All wavelengths to retrieve from.</param>
        /// <returns>Index closest wavelength.</returns>
        public static int GetClosestWavelength(double mostInterestingWavelength, double[] wavelengths)
        {
            // Returns -1 for an empty array. On ties the first index wins because only a strictly
            // smaller difference replaces it. A null array throws.
            int results = -1;
            
            double dLastDiffBetweenValues = double.NaN;
            for (int i = 0; i < wavelengths.Length; ++i)
            {
                double d = Math.Abs(mostInterestingWavelength - wavelengths[i]);
                // NaN marks that no difference has been recorded yet. A NaN wavelength makes its
                // difference NaN, so it never replaces an earlier candidate.
                if(double.IsNaN(dLastDiffBetweenValues)
                       || dLastDiffBetweenValues > d)
                {
                    results = i;
                    dLastDiffBetweenValues = d;
                }
            }

            return results;
        }
    }
}
