/*
 * Holds one loaded measurement with its test record, and tracks which visible on-link element is
 * selected along with the display core built for it. Setting the measurement triggers a new
 * selection near position 0. Every selection change, including a change to null, rebuilds
 * SelectedLinkElementCore through LinkElementBuilder with a fresh ThresholdsValidator. Previous
 * and next navigation walk the measurement's element enumeration and skip hidden elements. A
 * separate optimize range and phase flag are stored only through UpdateOptimizeRange and are read
 * back by IsInsideOptimizeRange and the nullable accessors.
 */
#region using

using Ralsanex.Olx.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.Olm;

#endregion

namespace Ralsanex.Olx.Core.Models
{
    public class MeasureCore : NotifierObject
    {
        private Olm.OlmMeasurement olmMeasurement;
        private Olm.LinkElement selectedLinkElement;
        private LinkElementCore selectedLinkElementCore;
        /// <summary>
        /// Both bounds start null, and IsInsideOptimizeRange returns false until both are set.
        /// </summary>
        private Distance? optimizeRangeStart = null;
        private Distance? optimizeRangeEnd = null;
        private bool optimizePhaseReached = false;

        /// <summary>
        /// Empty when no record was given; the TestRecord getter then supplies a placeholder.
        /// </summary>
        private Optional<ITestRecord> testRecord;

        public MeasureCore(Olm.OlmMeasurement olmMeasurement, ITestRecord testRecord)
        {
            // Because the field starts null, a non-null measurement here differs from it and
            // triggers the initial selection.
            this.OlmMeasurement = olmMeasurement;
            this.TestRecord = testRecord;
            this.ErrorCode = DataErrorCode.Success;
        }

        /// <summary>
        /// Returns a new placeholder instance on every call.
        /// </summary>
        public static ITestRecord DefaultTestRecord()
        {
            return new NestedTestRecord();
        }

        /// <summary>
        /// Read-only placeholder record: every getter returns a fixed sentinel (id -1, empty
        /// strings, Unknown mode, None verdict, rating -1), and every setter throws
        /// NotSupportedException. IsDefault returning true is how callers can tell this placeholder
        /// from a real record.
        /// </summary>
        private class NestedTestRecord : ITestRecord, IShareable
        {
            [DataMember(Name = "id", Order = 0)]
            public int Id
            {
                get
                {
                    return -1;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "testindex", Order = 1)]
            public int TestIndex
            {
                get
                {
                    return 0;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "timestamp", Order = 2)]
            public DateTime Timestamp
            {
                get
                {
                    // This is not fixed: it returns the current UTC time on each read, so two
                    // reads differ.
                    return DateTime.UtcNow;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "jobid", Order = 3)]
            public string JobId
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "testid", Order = 4)]
            public string TestId
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "resultid", Order = 5)]
            public string ResultId
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "file", Order = 6)]
            public string File
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "name", Order = 7)]
            public string Name
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "mode", Order = 8)]
            public MeasurementType Mode
            {
                get
                {
                    return MeasurementType.Unknown;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "verdict", Order = 9)]
            public TestVerdict Verdict
            {
                get
                {
                    return TestVerdict.None;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "useadvisor", Order = 10)]
            public bool UseAdvisor
            {
                get
                {
                    return false;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "rating", Order = 11)]
            public int AdvisorRating
            {
                get
                {
                    return -1;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "path", Order = 12)]
            public string Path
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }
            [DataMember(Name = "extention", Order = 13)]
            public string FileExtention
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    NotSupported();
                }
            }

            public bool IsDefault()
            {
                return true;
            }

            private static void NotSupported()
            {
                throw new NotSupportedException("Default TestRecord cannot be set.");
            }

            public string RemotePath(string serialNumber)
            {
                // The placeholder has no storage location, so it returns an empty path rather than
                // building one.
                return string.Empty;
            }
        }

        public OlmMeasurement OlmMeasurement
        {
            get
            {
                return this.olmMeasurement;
            }
            set
            {
                // Reselection runs only for a different value. Assigning null clears the
                // selection, because TryToSelectSpecificElement finds nothing to select.
                if (this.olmMeasurement != value)
                {
                    this.olmMeasurement = value;
                    this.TryToSelectSpecificElement(0);
                }
            }
        }

        public ITestRecord TestRecord
        {
            get
            {
                // DefaultTestRecord() is evaluated on every read, even when a record is held,
                // because C# evaluates the argument before OrElse runs.
                return this.testRecord.OrElse(DefaultTestRecord());
            }
            set
            {
                // A null value is stored as an empty Optional, not as a null record.
                this.testRecord = Optional<ITestRecord>.OfNullable(value);
            }
        }

        public DataErrorCode ErrorCode { get; set; }

        public void SelectPreviousElement()
        {
            // On the first visible element PreviousElement is null, so this clears the selection
            // and its core.
            this.SelectedLinkElement = this.PreviousElement;
        }

        public void SelectNextElement()
        {
            this.SelectedLinkElement = this.NextElement;
        }

        public Olm.LinkElement SelectedLinkElement
        {
            get
            {
                return this.selectedLinkElement;
            }
            private set
            {
                // The core is rebuilt only when ChangeProperty reports a new value, so reassigning
                // the same element does nothing.
                if (this.ChangeProperty(value, ref this.selectedLinkElement))
                {
                    this.UpdateSelectedLinkElementCore();
                }
            }
        }

        public LinkElementCore SelectedLinkElementCore
        {
            get
            {
                return this.selectedLinkElementCore;
            }
            private set
            {
                this.ChangeProperty(value, ref this.selectedLinkElementCore);
            }
        }

        public Olm.OlmPhysicalEvent SelectedOlmPhysicalEvent
        {
            get
            {
                var selectedLE = this.SelectedLinkElement;
                // Returns the element's first physical event, not one chosen by wavelength; it
                // returns null when there is no selection or no events.
                if (selectedLE is null || selectedLE.PhysicalEvents.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return selectedLE.PhysicalEvents.FirstOrDefault();
                }
            }
        }

        public void TryToSelectSpecificElement(double positionToSelect)
        {
            // A single position becomes (p, p, p): the nearest-element target is p and the fail
            // window is [p, p], so only a failing element exactly at p can override the nearest
            // one.
            this.TryToSelectSpecificElement(new Tuple<double, double, double>(positionToSelect, positionToSelect, positionToSelect));
        }

        public void TryToSelectSpecificElement(double positionToSelect, bool selectFirstFail)
        {
            this.TryToSelectSpecificElement(new Tuple<double, double, double>(positionToSelect, positionToSelect, positionToSelect), selectFirstFail);
        }


        public void TryToSelectSpecificElement(Tuple<double, double, double> positionToSelect)
        {
            this.TryToSelectSpecificElement(positionToSelect, false);
        }

        /// <summary>
        /// Item1 is the target for the nearest element, and Item2 to Item3 is the inclusive window
        /// in which failing elements win. For example, with visible elements at 100, 250 and 400
        /// where only 400 fails, (240, 200, 450) picks 400, while (240, 200, 300) picks 250. With
        /// selectFirstFail the window is ignored and the first failing element in enumeration order
        /// is chosen; without it, the last failing element inside the window is chosen.
        /// </summary>
        public void TryToSelectSpecificElement(Tuple<double, double, double> positionToSelect, bool selectFirstFail)
        {
            LinkElement le = null;
            if (OlmMeasurement != null && positionToSelect != null)
            {

                var failedOnes = new LinkElementCollection();
                var thresholdsValidator = ThresholdsValidator.Create(this.OlmMeasurement);
                foreach (LinkElement single in this.OlmMeasurement.LinkElements)
                {
                    // Hidden and off-link elements are never selected, not even as the nearest
                    // one.
                    if (single.Hidden || single.IsOnLink() == false)
                    {
                        continue;
                    }
                    if (selectFirstFail || (single.Position >= positionToSelect.Item2 && single.Position <= positionToSelect.Item3))
                    {
                        // The result is tested as a flag set, so any state that includes the Fail
                        // bit counts as failed.
                        if ((thresholdsValidator.ValidateLinkElement(single) & Kernos.MeasureState.Fail) == Kernos.MeasureState.Fail)
                        {
                            failedOnes.Add(single);
                        }
                    }

                    if (le is null)
                    { le = single; }
                    else
                    {
                        var distanceOld = Math.Abs(le.Position - positionToSelect.Item1);
                        var distanceNew = Math.Abs(single.Position - positionToSelect.Item1);
                        // The strict comparison keeps the earlier element when two are equally
                        // distant.
                        if (distanceNew < distanceOld)
                        {
                            le = single;
                        }
                    }
                }
                if (failedOnes.Count > 0)
                {
                    if (selectFirstFail)
                    {
                        le = failedOnes[0];
                    }
                    else
                    {
                        le = failedOnes[failedOnes.Count - 1];
                    }

                }
            }
            // This assignment is always made, even with null, so the core is rebuilt or cleared
            // through the setter.
            this.SelectedLinkElement = le;
        }

        public Olm.LinkElement PreviousElement
        {
            get
            {
                Olm.LinkElement previousElement = null;
                if (this.SelectedLinkElement != null)
                {
                    // Keeps the last visible element seen before the selected one. If the
                    // selection is never found in the enumeration, the last visible element is
                    // returned instead.
                    foreach (BaseLinkElement element in this.OlmMeasurement.LinkElements.GetLinkElementsEnumerator(true, false))
                    {
                        if (element is Olm.LinkElement le && !le.Hidden)
                        {
                            if (le.Equals(this.SelectedLinkElement))
                            {
                                break;
                            }
                            previousElement = le;
                        }
                    }
                }
                return previousElement;
            }
        }
        public Olm.LinkElement NextElement
        {
            get
            {
                bool firstHappend = false;
                if (this.SelectedLinkElement != null)
                {
                    // Returns the first visible element after the selection, or null when the
                    // selection is last or is not found.
                    foreach (BaseLinkElement element in this.OlmMeasurement.LinkElements.GetLinkElementsEnumerator(true, false))
                    {
                        if (element is Olm.LinkElement le && !le.Hidden)
                        {
                            if (firstHappend)
                            {
                                return le;
                            }
                            if (le.Equals(this.SelectedLinkElement))
                            {
                                firstHappend = true;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the core for the current selection with a new ThresholdsValidator without
        /// changing which element is selected.
        /// </summary>
        public void Update()
        {
            this.UpdateSelectedLinkElementCore();
        }

        public bool IsInsideOptimizeRange(Distance position)
        {

            if (this.optimizeRangeStart is null || this.optimizeRangeEnd is null)
            {
                return false;
            }
            // Both bounds are inclusive.
            return position >= this.optimizeRangeStart && position <= this.optimizeRangeEnd;
        }

        /// <summary>
        /// Returns true only when at least one of the three values actually changed, so callers can
        /// skip refreshing when nothing differs.
        /// </summary>
        public bool UpdateOptimizeRange(Distance? optimizeRangeStart, Distance? optimizeRangeEnd, bool optimizePhaseReached)
        {
            if (this.optimizeRangeStart != optimizeRangeStart || this.optimizeRangeEnd != optimizeRangeEnd || this.optimizePhaseReached != optimizePhaseReached)
            {
                this.optimizeRangeStart = optimizeRangeStart;
                this.optimizeRangeEnd = optimizeRangeEnd;
                this.optimizePhaseReached = optimizePhaseReached;
                return true;
            }
            return false;
        }

        private void UpdateSelectedLinkElementCore()
        {
            // The field is read directly, and the builder receives this whole MeasureCore to work
            // out the selected element's display.
            if (this.selectedLinkElement != null)
            {
                var thresholdsValidator = ThresholdsValidator.Create(this.OlmMeasurement);
                this.SelectedLinkElementCore = LinkElementBuilder.BuildSelectedLinkElement(this, thresholdsValidator);
                return;
            }
            this.SelectedLinkElementCore = null;
        }

        public double? OptimizeRangeStart {
            get
            {
                if (this.optimizeRangeStart.HasValue)
                {
                    // Converted with Distance's explicit conversion to double; the value is null
                    // while no start bound is set.
                    return (double)this.optimizeRangeStart.GetValueOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        public double? OptimizeRangeEnd
        {
            get
            {
                if (this.optimizeRangeEnd.HasValue)
                {
                    // Same conversion as the start bound; the value is null until
                    // UpdateOptimizeRange stores an end.
                    return (double)this.optimizeRangeEnd.GetValueOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        public bool OptimizePhaseReached
        {
            get
            {
                // Stored alongside the range but not consulted by IsInsideOptimizeRange.
                return this.optimizePhaseReached;
            }
        }
    }
}
