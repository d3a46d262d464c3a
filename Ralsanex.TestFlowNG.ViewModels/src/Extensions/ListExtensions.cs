/*
 * Splits a sequence into consecutive lists of chunkSize items by grouping on index / chunkSize;
 * five items with size 2 give [0,1], [2,3], [4].
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    public static class ListExtensions
    {
        public static List<List<T>> DivideIntoSlots<T>(this IEnumerable<T> source, int chunkSize)
        {
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
