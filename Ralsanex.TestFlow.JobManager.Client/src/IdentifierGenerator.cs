using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Makes test identifiers from ranges: "Fiber 001" to "Fiber 012" gives Fiber 001 … Fiber 012; several
    /// ranges give every combination, joined by the separator of the range before. From and To have the
    /// same length and differ only in their trailing number.
    /// </summary>
    public class IdentifierGenerator
    {
        private const int MaxNumberLength = 9;

        /// <summary>
        /// The aggregated identifiers, at most max of them.
        /// </summary>
        public IEnumerable<string> ForPreview(IEnumerable<IIdentifierGeneratorInput> inputs, int max)
        {
            return Combinations(inputs.ToList(), max).Select(parts => Aggregate(parts)).ToList();
        }

        /// <summary>
        /// New test identifiers with their custom identifiers, at most max of them.
        /// </summary>
        public IEnumerable<ITestIdentifier> For(IEnumerable<IIdentifierGeneratorInput> inputs, int max)
        {
            var groupId = Guid.NewGuid().ToString();
            var identifiers = new List<ITestIdentifier>();
            foreach (var parts in Combinations(inputs.ToList(), max))
            {
                identifiers.Add(new TestIdentifier
                {
                    ObjectUniqueIdentifier = Guid.NewGuid(),
                    TimeStamp = DateTime.UtcNow,
                    State = SyncObjectState.Dirty,
                    AggregatedIdentifier = Aggregate(parts),
                    RowNr = identifiers.Count,
                    GroupId = groupId,
                    CustomIdentifiers = parts.Select(p => (ICustomIdentifier)new CustomIdentifier
                    {
                        ObjectUniqueIdentifier = Guid.NewGuid(),
                        DisplayName = p.Input.Name,
                        Value = p.Value
                    }).ToList()
                });
            }
            return identifiers;
        }

        private struct Part
        {
            public IIdentifierGeneratorInput Input;
            public string Value;
        }

        private static string Aggregate(IList<Part> parts)
        {
            var text = string.Empty;
            for (int i = 0; i < parts.Count; i++)
                text += (i == 0 ? string.Empty : parts[i - 1].Input.Separator ?? string.Empty) + parts[i].Value;
            return text;
        }

        private static IEnumerable<IList<Part>> Combinations(IList<IIdentifierGeneratorInput> inputs, int max)
        {
            var values = inputs.Select(input => Values(input, max)).ToList();
            if (values.Count == 0 || max <= 0)
                yield break;
            var index = new int[values.Count];
            for (int count = 0; count < max; count++)
            {
                yield return index.Select((v, i) => new Part { Input = inputs[i], Value = values[i][v] }).ToList();
                int position = values.Count - 1;
                while (position >= 0 && ++index[position] == values[position].Count)
                    index[position--] = 0;
                if (position < 0)
                    yield break;
            }
        }

        /// <summary>
        /// The values of one range, e.g. "A-08".."A-11" gives.
        /// </summary>
        private static List<string> Values(IIdentifierGeneratorInput input, int max)
        {
            var from = input.From ?? string.Empty;
            var to = string.IsNullOrEmpty(input.To) ? from : input.To;
            if (from.Length != to.Length)
                throw new InvalidInputLengthException($"'{from}' and '{to}' differ in length");
            if (from == to)
                return new List<string> { from };
            int digits = 0;
            while (digits < from.Length && char.IsDigit(from[from.Length - 1 - digits]) && char.IsDigit(to[to.Length - 1 - digits]))
                digits++;
            var prefix = from.Substring(0, from.Length - digits);
            if (digits == 0 || prefix != to.Substring(0, to.Length - digits))
                throw new InvalidInputFormatException($"'{from}' and '{to}' differ other than in their trailing number");
            if (digits > MaxNumberLength)
                throw new InvalidInputNumberLengthException($"'{from}' has a number longer than {MaxNumberLength} digits");
            long first = long.Parse(from.Substring(prefix.Length)), last = long.Parse(to.Substring(prefix.Length));
            if (first > last)
                throw new InvalidInputFormatException($"'{from}' comes after '{to}'");
            var values = new List<string>();
            for (long number = first; number <= last && values.Count < max; number++)
                values.Add(prefix + number.ToString().PadLeft(digits, '0'));
            return values;
        }
    }
}
