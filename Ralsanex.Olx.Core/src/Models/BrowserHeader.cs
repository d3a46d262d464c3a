/*
 * Holds a title that is set once at construction and is read-only afterwards.
 */
namespace Ralsanex.Olx.Core.Models
{
    public class BrowserHeader
    {
        public BrowserHeader(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
