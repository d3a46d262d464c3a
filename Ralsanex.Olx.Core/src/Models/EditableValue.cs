/*
 * Describes one editable numeric setting: its value, allowed range, real limit, units and an
 * optional list of predefined values. The caller supplies delegates that format the value for
 * display and for editing and that save it. ValueTypesExtensions turns the value type into display
 * text.
 */
using System;
using Ralsanex.Kernos;

namespace Ralsanex.Olx.Core.Models
{
    public class EditableValue : NotifierObject
    {
        private Unit selectedUnit;
        private string subName;
        private bool valueisanint;

        /// <summary>
        /// Defaults are: show the unit when formatting, no real limit, and index -1, so no
        /// predefined value is selected and IsCustomPredefinedValueSelected starts true.
        /// </summary>
        public EditableValue()
        {
            DisplayFormatValueShowUnit = true;
            RealLimit = null;
            PredefinedValuesSelectedIndex = -1;
        }

        public string Name { get; set; }

        public string SubName
        {
            get
            {
                // A null SubName reads back as an empty string.
                return subName != null ? subName : string.Empty;
            }
            set
            {
                subName = value;
            }
        }

        public Tuple<double, Unit> RangeMaximum { get; set; }

        public Tuple<double, Unit> RangeMinimum { get; set; }

        public Tuple<double, Unit> RealLimit { get; set; }

        public string RealLimitName { get; set; }

        /// <summary>
        /// You need to change this property to tru if the value is displayed as an nteger.
        /// </summary>
        public bool ValueIsAnInt
        {
            get
            {
                return valueisanint;
            }
            set
            {
                valueisanint = value;
            }
        }

        public double Value { get; set; }

        public Unit SelectedUnit
        {
            get { return selectedUnit; }
            // Only SelectedUnit passes its setter through the base ChangeProperty with its
            // property name; the other setters just store the value.
            set { ChangeProperty(value, ref selectedUnit, "SelectedUnit"); }
        }

        public Unit[] Units { get; set; }

        public ValueTypes ValueType { get; set; }

        public Func<Tuple<double, Unit>, Tuple<string, Unit>> DisplayFormatValue { get; set; }

        public bool DisplayFormatValueShowUnit { get; set; }

        public Func<Tuple<double, Unit>, Tuple<string, Unit>> EditionFormatValue { get; set; }

        public Action Save { get; set; }

        public double[] PredefinedValues { get; set; }

        public int PredefinedValuesSelectedIndex { get; set; }

        public Func<double, string> PredefinedValuesFormatValue { get; set; }

        public bool IsCustomPredefinedValueSelected
        {
            get
            {
                // A missing list or an index outside it counts as a custom value. With three
                // predefined values, index 1 gives false, while -1 or 3 give true.
                return PredefinedValues == null || PredefinedValuesSelectedIndex < 0 || PredefinedValuesSelectedIndex >= PredefinedValues.Length;
            }
        }

        public double? DefaultValue { get; set; }

        public enum ValueTypes
        {
            Straight,
            Minimum,
            Maximum
        }
    }

    public static class ValueTypesExtensions
    {
        public static string ToResourceString(this EditableValue.ValueTypes valueType)
        {
            switch (valueType)
            {
                case EditableValue.ValueTypes.Minimum:
                    return Properties.Resources.Minimum;

                case EditableValue.ValueTypes.Maximum:
                    return Properties.Resources.Maximum;

                // Straight has no resource entry and falls back to its enum name.
                default:
                    return valueType.ToString();
            }
        }
    }
}
