/*
 * Models one identifier of a measure as a name and a text value, with a display order and an
 * optional tap command. The date and geolocation subclasses compute their value from typed data
 * and ignore any value assigned to it. The enum subclass keeps its own copy of its allowed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Ralsanex.Fip.Models.GeoLocation;

namespace Ralsanex.Fip.Models.Identifications
{
    /// <summary>
    /// One identifier of a measure: its name and value. A custom field is one the user or the host
    /// named, as the test-flow identifiers are.
    /// </summary>
    public class IdentificationField
    {
        public IdentificationField(string name, string value = "", bool customField = false)
        {
            Name = name;
            Value = value;
            CustomField = customField;
        }

        public string Name { get; private set; }

        public virtual string Value { get; set; }

        public bool CustomField { get; private set; }

        public int Order { get; set; }

        /// <summary>
        /// What a tap on the field runs; null for fields that cannot be clicked.
        /// </summary>
        public ICommand Command { get; set; }
    }

    public class DateTimeIdentificationField : IdentificationField
    {
        public DateTimeIdentificationField(string name, DateTime dateTime) : base(name)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; set; }

        public override string Value
        {
            // DateTime.MinValue means unset and gives an empty text; any other value uses the
            // invariant "u" pattern, which puts the year first and ends with Z.
            get { return DateTime == DateTime.MinValue ? string.Empty : DateTime.ToString("u", CultureInfo.InvariantCulture); }
            set { }
        }
    }

    public class EnumIdentificationField : IdentificationField
    {
        private readonly List<string> _possibleValues;

        public EnumIdentificationField(string name, IEnumerable<string> possibleValues, string value) : base(name, value)
        {
            // Copies the given values, so later changes to the caller's collection do not alter
            // this list.
            _possibleValues = new List<string>(possibleValues);
        }

        public IEnumerable<string> GetPossibleValues()
        {
            return _possibleValues;
        }
    }

    public class GeolocationIdentificationField : IdentificationField
    {
        public GeolocationIdentificationField(string name) : base(name)
        {
        }

        public GeoLocationModel Geolocation { get; set; }

        public override string Value
        {
            get
            {
                if (Geolocation == null)
                    return string.Empty;

                // Each coordinate gets six decimals with a dot as separator; for example, latitude
                // 45.5 and longitude -73.25 give "45.500000, -73.250000".
                return string.Format(CultureInfo.InvariantCulture, "{0:0.000000}, {1:0.000000}", Geolocation.Latitude, Geolocation.Longitude);
            }
            set { }
        }
    }
}
