/*
 * Builds one column of a fixed-width text table. The header and any added values are stored, the
 * column width grows to the longest entry, and the indexer returns either the header or a value
 * padded to that width. Marker characters at either end of the header choose the alignment and the
 * characters used to fill out the header.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    class LogField
    {
        /// <summary>
        /// Template for a composite format item: a width of -6 yields "{0,-6}", which left-aligns
        /// the value in six characters.
        /// </summary>
        private const string format = "{{0,{0}}}";
        private readonly bool leftAlign;
        private readonly string header;
        /// <summary>
        /// Cached format, rebuilt in GetString only when width differs from the width it was last
        /// built for.
        /// </summary>
        private string workingFormat = "{0}";
        private int workingWidth;
        private int width;
        private char leftPadding = ' ';
        private char rightPadding = ' ';
        private Padding padding;
        private readonly List<string> _values = new List<string>();

        [Flags]
        private enum Padding
        {
            None = 0,
            Left = 1,
            Right = 2,
            Both = 3
        }

        internal LogField(string header)
        {
            if (header == null || header.Length == 0)
            {
                throw new ArgumentException("header");
            }
            leftAlign = true;
            // A leading non-letter-or-digit becomes the left fill character and right-aligns
            // values, so "-Name" gives the header "Name" filled with '-'.
            if (Char.IsLetterOrDigit(header[0]) == false)
            {
                if (header.Length == 1)
                {
                    throw new ArgumentException("header");
                }
                leftPadding = header[0];
                padding = Padding.Left;
                leftAlign = false;
                header = header.Substring(1);
            }
            // A trailing marker sets the right fill and switches back to left alignment, so
            // "*Name*" uses both fills with left-aligned values; a header made only of markers,
            // such as "**", throws here.
            if (Char.IsLetterOrDigit(header[header.Length - 1]) == false)
            {
                if (header.Length == 1)
                {
                    throw new ArgumentException("header");
                }
                rightPadding = header[header.Length - 1];
                header = header.Substring(0, header.Length - 1);
                padding |= Padding.Right;
                leftAlign = true;
            }
            this.header = header;
            this.Reset();
        }

        internal void Add(Object value)
        {
            string s = value.ToString();
            // The header stays at index 0, so added values start at index 1.
            this._values.Add(s);
            if (s.Length > this.width)
            {
                this.width = s.Length;
            }
        }

        internal string this[int i]
        {
            get
            {
                // Index 0 is the header; any other index maps directly onto _values, whose first
                // entry is also the header.
                if (i == 0)
                {
                    return this.GetHeader();
                }
                return this.GetString(this._values[i]);
            }
        }

        internal void Reset()
        {
            this._values.Clear();
            this._values.Add(this.header);
            // Width restarts at the header length, and the cached format is rebuilt on the next
            // call if the width now differs.
            this.width = this.header.Length;
        }

        private string GetString(Object value)
        {
            if (this.workingWidth != this.width)
            {
                this.workingWidth = this.width;
                int w = this.leftAlign ? -this.width : this.width;
                this.workingFormat = String.Format(format, w);
            }
            return String.Format(this.workingFormat, value);
        }

        private string GetHeader()
        {
            switch (this.padding)
            {
                case Padding.Left:
                    return this.header.PadLeft(this.width, this.leftPadding);
                case Padding.Right:
                    return this.header.PadRight(this.width, this.rightPadding);
                case Padding.Both:
                    // Splits the fill with any odd extra character on the right: for "-Name=" at
                    // width 9 the header is padded left to 4+5/2=6 and then right to 9, giving
                    // "--Name===".
                    int width = this.header.Length + (this.width - this.header.Length) / 2;
                    return this.header.PadLeft(width, this.leftPadding).PadRight(this.width, this.rightPadding);
                default:
                    // Without markers the header is formatted like a value, left-aligned.
                    return this.GetString(this.header);
            }
        }
    }
}
