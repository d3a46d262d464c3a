/*
 * Specialized tests; None, with value 0, means that no specialized test is selected.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum SpecializedTest
    {
        None,
        SplitterDetection
    }
}
