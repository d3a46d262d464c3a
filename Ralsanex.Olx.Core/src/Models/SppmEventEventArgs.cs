using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// The arguments that accompany a SPPM event, e.g. when auto-switch is turned Off or On, 
    /// or when valid power meter is discovered
    /// </summary>
    public class SppmEventEventArgs : EventArgs
    {
        /// <summary>
        /// Text is stored exactly as passed, with no parsing of the event content.
        /// </summary>
        public SppmEventEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets a value indicating the text corresponding to the change in SPPM state
        /// </summary>
        public String Text { get; private set; }

    }
}
