/*
 * Defines the fixed sleep-timer choices as pairs of a time in seconds and a localized label, and
 * converts between the two by a linear search over that list. TimeFromDescription returns 0 for
 * text that matches no label, and DescriptionFromTime returns an empty string for a time with no
 * entry.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Models
{
    public class SetSleepTimerValues
    {
        private const int SECONDS_IN_MINUTE = 60;

        /// <summary>
        /// These resource strings are read once, when the class is initialized, so the labels do
        /// not follow a later change of UI culture.
        /// </summary>
        private static readonly string MINUTES = Olx.Core.Properties.Resources.Minutes;
        private static readonly string NEVER = Olx.Core.Properties.Resources.Never;

        /// <summary>
        /// Each entry holds seconds and a label; for example, 0xF gives 900 seconds and the label
        /// "15" followed by the minutes text.
        /// </summary>
        private static readonly List<Tuple<int, string>> choices = new List<Tuple<int, string>>
        {
            new Tuple<int, string>(0x2 * SECONDS_IN_MINUTE, String.Format("{0} {1}", 0x02, MINUTES)),
            new Tuple<int, string>(0x5 * SECONDS_IN_MINUTE, String.Format("{0} {1}", 0x05, MINUTES)),
            new Tuple<int, string>(0xF * SECONDS_IN_MINUTE, String.Format("{0} {1}", 0x0F, MINUTES)),
            new Tuple<int, string>(0x1E * SECONDS_IN_MINUTE, String.Format("{0} {1}", 0x1E, MINUTES)),
        };

        public static List<Tuple<int, string>> Choices()
        {
            // The shared list itself is returned, so a caller that changes it changes the choices
            // for every user of this class.
            return choices;
        }


        public static int TimeFromDescription(string description)
        {
            foreach (Tuple<int, string> value in choices)
            {
                // Labels are compared with ordinal string equality, so the text must match
                // exactly, including case.
                if (value.Item2 == description)
                {
                    return value.Item1;
                }
            }

            return 0;
        }
        public static string DescriptionFromTime(int time)
        {
            foreach (Tuple<int, string> value in choices)
            {
                if (value.Item1 == time)
                {
                    return value.Item2;
                }
            }

            return String.Empty;
        }
    }
}
