/*
 * Wraps an Otdr Wavelength behind a double Value with a Selected flag, and formats the wavelength
 * with or without its unit.
 */
using Ralsanex.Kernos;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Models
{
    public class SelectableWavelength
    {


        /* 
         * Fields
         */





        /* 
         * Properties
         */
        public bool Selected { get; set; }

        public double Value
        {
            get => this.value.Value;
            // Each set builds a new Wavelength from the number given.
            set => this.value = new Wavelength(value);
        }
        Wavelength value;


        /* 
         * Methods
         */
        public override string ToString()
        {
            return this.ToString(true);
        }

        public string ToString(bool includeUnit)
        {
            // "U" is used when the unit is wanted and "N" when it is not; the parameterless
            // ToString asks for the unit.
            return this.value.ToString(includeUnit ? "U" : "N", null);
        }
    }
}
