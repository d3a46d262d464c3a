/*
 * One reading with an optional kind, its verdict, its value and unit as text, and a timestamp.
 */
using System;
using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class MinMaxResultModel
    {
        public ReadingKind? Kind { get; set; }

        public TestVerdict Verdict { get; set; }

        public string Value { get; set; }

        public string Unit { get; set; }

        public DateTime DateTime { get; set; }
    }
}
