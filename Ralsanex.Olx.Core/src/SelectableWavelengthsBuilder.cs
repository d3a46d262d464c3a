using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// Helper class for converting a wavelength from an OlmInstrument to a SelectableWavelength from MooreCharts.Model.
    /// </summary>
    public static class SelectableWavelengthsBuilder
    {
        /// <summary>
        /// Generates a list of SelectableWavelength from a list of wavelength.
        /// </summary>
        /// <param name="allWavelengths">Available wavelengths.</param>
        /// <param name="selectedWavelengths">Selected wavelength.</param>
        /// <returns>Selectable wavelengths.</returns>
        public static SelectableWavelength[] Build(double[] allWavelengths, double[] selectedWavelengths)
        {
            // A null list of available wavelengths gives null, not an empty array. A null selected
            // list leaves every entry unselected.
            if (allWavelengths == null)
            {
                return null;
            }

            SelectableWavelength[] result = new SelectableWavelength[allWavelengths.Length];
            for (int i = 0; i < allWavelengths.Length; i++)
            {
                result[i] = new SelectableWavelength()
                {
                    Value = allWavelengths[i],
                    Selected = selectedWavelengths != null && Mathematics.ContainsDouble(selectedWavelengths, allWavelengths[i])
                };
            }

            return result;
        }
    }
}
