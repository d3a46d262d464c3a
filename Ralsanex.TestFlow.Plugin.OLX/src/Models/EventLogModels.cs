/*
 * Models for the events detected on a trace. Event holds the measured values and pass/fail state
 * shared by every event, and EventItem adds peak shape, scan range and point power data.
 * FaultDetectReport carries a list of such items with a stored count, while FiberDetectReport
 * carries at most one item and derives its count from it.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.SDK.Interface;

namespace Ralsanex.TestFlow.Plugin.OLX.Models
{
    public class FaultDetectReport
    {
        /// <summary>
        /// Backing list, created empty by the constructor and replaced only through the EventList
        /// setter.
        /// </summary>
        List<EventItem> Events;

        /// <summary>
        /// Only the EventList setter keeps this in step: assigning a list of 3 items gives 3, but
        /// adding a fourth through the getter leaves it at 3.
        /// </summary>
        public int EventsCount { get; set; }
        public int EventId { get; set; }
        public List<EventItem> EventList
        {
            get
            {
                return Events;
            }
            set
            {
                Events = value;
                // Count is read from the new value, so the value assigned must not be null.
                EventsCount = Events.Count;
            }
        }

        public FaultDetectReport()
        {
            Events = new List<EventItem>();
        }
    }

    public class FiberDetectReport
    {
        EventItem Event;

        /// <summary>
        /// Worked from the stored item: 1 when one is set, 0 when it is null.
        /// </summary>
        public int EventsCount
        {
            get
            {
                return Event != null ? 1 : 0;
            }
        }
        public int EventId { get; set; }
        public EventItem EventItem
        {
            get
            {
                return Event;
            }
            set
            {
                Event = value;
            }
        }
    }

    public abstract class Event
    {
        public decimal Distance { get; set; }
        public decimal Loss { get; set; }
        public decimal Reflectance { get; set; }
        public decimal Slope { get; set; }
        public bool UsePassFail { get; set; }
        public bool Pass { get; set; }
        public EventType Type { get; set; }
        public List<Data> Data { get; set; }
    }

    public class EventItem : Event
    {
        public decimal Width { get; set; }
        public PeakType Peak { get; set; }
        public bool IsManual { get; set; }
        public decimal StartOfLinearScan { get; set; }
        public decimal EndOfLinearScan { get; set; }
        public List<decimal> PointPowerList { get; set; }
    }

    public enum PeakType
    {
        NonReflective,
    	Reflective,
    	HighGain,
    }

    /// <summary>
    /// Key/value pair held in an Event's Data list.
    /// </summary>
    public class Data
    {
        public string DataKey { get; set; }
        public decimal DataValue { get; set; }
    }
}
