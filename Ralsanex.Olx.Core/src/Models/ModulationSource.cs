/*
 * Maps between the modulation settings in ModulationsValue, their integer values and their
 * Description texts, using reflection over the enum's fields. GetModulationValue and
 * GetModulationDescription scan those fields in declaration order and stop at the first match.
 * GetModulationName uses the plain member name instead, and Modulations lists every description in
 * enum value order for display.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralsanex.Kernos;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.Olx.Core.Models.TestFlow;

namespace Ralsanex.Olx.Core.Models
{
    public class ModulationSource
    {
        public enum ModulationsValue
        {
            /// <summary>
            /// Each member's integer value is the modulation frequency in hertz shown in its
            /// description, with CW as 0, and the lookups below return these numbers.
            /// </summary>
            [Description("CW")] CW = 0,
            [Description("270 Hz")] first = 270,
            [Description("330 Hz")] second = 330,
            [Description("1 kHz")] third = 1000,
            [Description("2 kHz")] forth = 2000
        }

        public static int GetModulationValue(string description)
        {
            FieldInfo[] fields = typeof(ModulationsValue).GetFields();

            // A field that has a Description is matched on that text, and a field without one is
            // matched on its name.
            foreach (FieldInfo fi in fields)
            {
                DescriptionAttribute attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                {
                    if (attribute.Description == description)
                    {
                        // For example, "1 kHz" matches the member with value 1000, and 1000 is
                        // returned.
                        return (int)fi.GetValue(null);
                    }
                }
                else
                {
                    if (fi.Name == description)
                    {
                        return (int)fi.GetValue(null);
                    }
                }
            }

            // Unmatched text gives 0, which is also CW's value, so the result alone does not show
            // whether the text was found.
            return 0;
        }

        public static string GetModulationDescription(int value)
        {
            FieldInfo[] fields = typeof(ModulationsValue).GetFields();

            foreach (FieldInfo fi in fields)
            {
                DescriptionAttribute attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
                // Only fields that carry a Description are considered, and the first field whose
                // value equals the argument wins; for example, 330 gives "330 Hz".
                if(attribute != null && (int)fi.GetValue(null) == value)
                {
                    return attribute.Description;
                }
            }

            // A value that is not a member, such as 500, gives an empty string.
            return string.Empty;
        }

        public static string GetModulationName(int value)
        {
            // Enum.GetName returns the member name, for example "third" for 1000, or null when no
            // member has that value.
            return Enum.GetName(typeof(ModulationsValue), value);
        }

        public static string[] Modulations
        {
            get
            {
                List<string> valueList = new List<string>();
                foreach (var modulation in Enum.GetValues(typeof(ModulationsValue)))
                {
                    // The attribute is read from the field with the member's name, and indexing
                    // [0] relies on every member carrying a Description.
                    DescriptionAttribute[] attributes = (DescriptionAttribute[])modulation.GetType().GetField(modulation.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                    valueList.Add(attributes[0].Description);
                }

                return valueList.ToArray();
            }
        }
    }
}
