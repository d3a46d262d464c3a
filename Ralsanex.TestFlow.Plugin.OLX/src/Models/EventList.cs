/*
 * Wraps a private list of EventItem objects that starts out empty.
 */
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Plugin.OLX.Models
{
    public class EventList
    {
        private List<EventItem> eventList { get; set; } = new List<EventItem>();
    }
}
