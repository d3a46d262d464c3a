/*
 * Keeps the identifiers of a measure as an ordered field list that starts with a date field and a
 * geolocation field. Other fields are added by name through SetValue, each taking the next Order,
 * and CommitChanges tells subscribers that the edits are done. The repository holds one
 * identification, which is created when the repository is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Fip.Models.GeoLocation;

namespace Ralsanex.Fip.Models.Identifications
{
    /// <summary>
    /// The identifiers of a measure: its date, its location and the identifiers set by name.
    /// </summary>
    public class FipIdentification
    {
        public const string DateFieldName = "Date";
        public const string LocationFieldName = "Location";

        private readonly List<IdentificationField> _fields = new List<IdentificationField>();
        private readonly GeolocationIdentificationField _geolocationField;

        private FipIdentification()
        {
            // The date field goes first because DateField reads index 0; its MinValue date shows
            // as an empty value until a date is set.
            _fields.Add(new DateTimeIdentificationField(DateFieldName, DateTime.MinValue) { Order = 0 });
            _geolocationField = new GeolocationIdentificationField(LocationFieldName) { Order = 1 };
            _fields.Add(_geolocationField);
        }

        public static FipIdentification CreateMeasureIdentification()
        {
            return new FipIdentification();
        }

        public event EventHandler ChangesCommitted;

        public IEnumerable<IdentificationField> Fields
        {
            // Returns the list itself, in insertion order.
            get { return _fields; }
        }

        public DateTimeIdentificationField DateField
        {
            get { return (DateTimeIdentificationField)_fields[0]; }
        }

        public GeoLocationModel Geolocation
        {
            get { return _geolocationField.Geolocation; }
            set { _geolocationField.Geolocation = value; }
        }

        public GeolocationIdentificationField GeolocationField
        {
            get { return _geolocationField; }
        }

        public IdentificationField GetField(string name)
        {
            // Returns the first field with exactly that name, or null; the match is
            // case-sensitive.
            return _fields.FirstOrDefault(field => field.Name == name);
        }

        /// <summary>
        /// Sets the value of the identifier of that name, adding it as a custom field when the
        /// measure has none.
        /// </summary>
        public void SetValue(string name, string value)
        {
            var field = GetField(name);
            if (field == null)
            {
                // A new field takes the current count as its Order; with the two built-in fields,
                // the first custom field gets 2.
                field = new IdentificationField(name, value, true) { Order = _fields.Count };
                _fields.Add(field);
                return;
            }

            // Setting Date or Location by name changes nothing, because those fields ignore
            // assigned values.
            field.Value = value;
        }

        public void CommitChanges()
        {
            ChangesCommitted?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface IIdentificationRepository
    {
        FipIdentification Identification { get; set; }
    }

    public class IdentificationRepository : IIdentificationRepository
    {
        public FipIdentification Identification { get; set; } = FipIdentification.CreateMeasureIdentification();
    }
}
