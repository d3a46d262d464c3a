/*
 * Builds display rows of loss and reflectance values, each paired with a threshold verdict, for
 * the link element selected in a MeasureCore or for each of its visible sub-elements. The two
 * public factories check their inputs and then hand off to InternalCreate, which picks either the
 * parent element or a sub-element as the source. For the parent, and for any sub-element that has
 * no worst-loss event, rows are built per physical event in ascending wavelength order. A
 * sub-element that has a worst-loss event yields only its worst loss row and, if present, its
 * worst reflectance row. The element type decides which of the two row lists get filled.
 */
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.Olm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Immutable after construction except for the contents of the two row lists, which
    /// InternalCreate fills right after calling the constructor.
    /// </summary>
    public class ElementDetailsValues
    {
        public ElementDetailsValues(LinkElementCore linkElementCore, string type, string position)
        {
            this.LinkElementCore = linkElementCore;
            this.Type = type;
            this.Position = position;
            this.LossValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
            this.ReflectanceValues = new List<Tuple<string, string, TestVerdict, string, Kernos.Unit>>();
        }

        public LinkElementCore LinkElementCore { get; }
        public string Type { get; }
        public string Position { get; }
        /// <summary>
        /// Each row tuple holds the wavelength label, the formatted value, the verdict, an
        /// always-empty fourth string and the unit, which is always dB here.
        /// </summary>
        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> LossValues { get; }
        public List<Tuple<string, string, TestVerdict, string, Kernos.Unit>> ReflectanceValues { get; }

        /// <summary>
        /// Returns null unless the measure, its measurement, the selected element and that
        /// element's prebuilt core are all present. It passes a null sub-element, so InternalCreate
        /// lists full per-wavelength data for the parent.
        /// </summary>
        public static ElementDetailsValues CreateLinkElementFrom(MeasureCore measure)
        {
            if (measure is null || measure.OlmMeasurement is null || measure.SelectedLinkElement is null || measure.SelectedLinkElementCore is null)
            {
                return null;
            }
            return InternalCreate(measure.OlmMeasurement, null, measure.SelectedLinkElement, measure.SelectedLinkElementCore);
        }

        /// <summary>
        /// Returns null when there is no selection or it has no sub-elements, and also when fewer
        /// than two visible sub-elements remain. For example, three sub-elements with one hidden
        /// give an array of two, while two with one hidden give null. Each visible sub-element gets
        /// its own core from LinkElementBuilder, because the selected element's core describes only
        /// the parent.
        /// </summary>
        public static ElementDetailsValues[] CreateSubLinkElementsFrom(MeasureCore measure)
        {
            if (measure is null || measure.OlmMeasurement is null || measure.SelectedLinkElement is null || measure.SelectedLinkElement.SubLinkElements.Count == 0)
            {
                return null;
            }

            var subLinkElementsDetails = new List<ElementDetailsValues>();
            foreach (SubLinkElement sole in measure.SelectedLinkElement.SubLinkElements)
            {
                if (sole.Hidden)
                {
                    continue;
                }
                var thresholdsValidator = ThresholdsValidator.Create(measure.OlmMeasurement);
                var linkElementCore = LinkElementBuilder.BuildSubLinkElement(measure, measure.SelectedLinkElement, sole, thresholdsValidator);
                subLinkElementsDetails.Add(InternalCreate(measure.OlmMeasurement, sole, measure.SelectedLinkElement, linkElementCore));
            }
            return subLinkElementsDetails.Count > 1 ? subLinkElementsDetails.ToArray() : null;
        }

        /// <summary>
        /// Returns null if any of the measurement, the parent or the core is missing; a null
        /// subLinkElement is allowed and means the parent itself is described.
        /// </summary>
        private static ElementDetailsValues InternalCreate(OlmMeasurement olmMeasurement, SubLinkElement subLinkElement, LinkElement parentlinkElement, LinkElementCore linkElementCore)
        {
            if (olmMeasurement is null || parentlinkElement is null || linkElementCore is null)
            {
                return null;
            }

            var thresholdsValidator = ThresholdsValidator.Create(olmMeasurement);
            BaseLinkElement linkElement;
            OlmPhysicalEvent olmPEWithWorstLoss = null;
            OlmPhysicalEvent olmPEWithWorstReflectance = null;
            // The worst-event references stay null for the parent, and that null routes the parent
            // into the full-data branch below.
            if (subLinkElement is null)
            {
                linkElement = parentlinkElement;
            }
            else
            {
                linkElement = subLinkElement;
                olmPEWithWorstLoss = subLinkElement.WorstLoss;
                olmPEWithWorstReflectance = subLinkElement.WorstReflectance;
            }

            // The position is formatted with the "S5" distance format, and the type text comes
            // from the element's own resource string.
            var details = new ElementDetailsValues(
                                            linkElementCore,
                                            linkElement.GetTypeResourceString(),
                                            new Distance(linkElement.Position).ToString("S5"));

            // A sub-element whose WorstLoss is null also lands here, so it lists all of its
            // physical events rather than nothing.
            if (olmPEWithWorstLoss is null) // add complet data
            {
                var olmPEsSortedByWavelengths = from pe in linkElement.PhysicalEvents orderby pe.Wavelength select pe;
                foreach (OlmPhysicalEvent pe in olmPEsSortedByWavelengths)
                {
                    var thresholdValidator = thresholdsValidator.GetValidator(pe.Wavelength);
                    var wavelength = new Wavelength(pe.Wavelength).ToString("N");
                    // End and module reflections get no loss row.
                    if (linkElement.Type != LinkElementType.EndReflection && linkElement.Type != LinkElementType.ModuleReflection)
                    {
                        details.LossValues.Add(
                                                new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                    wavelength,
                                                    new Loss(pe.PhysicalEvent.Loss, pe.PhysicalEvent.Status).ToString(),
                                                    linkElement is LinkElement
                                                        ? thresholdValidator.ValidateLoss((LinkElement)linkElement, pe.PhysicalEvent.Loss).ToTestVerdict()
                                                        : thresholdValidator.ValidateLoss(parentlinkElement, subLinkElement, pe.PhysicalEvent.Loss).ToTestVerdict(),
                                                    string.Empty,
                                                    Kernos.Unit.dB));
                    }
                    // Attenuating splices, non-reflective events and module reflections get no
                    // reflectance row.
                    if (linkElement.Type != LinkElementType.AttenuatingSplice && linkElement.Type != LinkElementType.NoReflection && linkElement.Type != LinkElementType.ModuleReflection)
                    {
                        TestVerdict reflectanceVerdict;
                        if (linkElement is LinkElement)
                        {
                            // The EstimationUsed bit of the event status is passed through so the
                            // validator knows the reflectance was estimated.
                            reflectanceVerdict = thresholdValidator.ValidateReflectance((LinkElement)linkElement, pe.PhysicalEvent.Reflectance, (pe.PhysicalEvent.Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed).ToTestVerdict();
                        }
                        else
                        {
                            reflectanceVerdict = thresholdValidator.ValidateReflectance(parentlinkElement, subLinkElement, pe.PhysicalEvent.Reflectance, (pe.PhysicalEvent.Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed).ToTestVerdict();
                        }
                        details.ReflectanceValues.Add(
                                                new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                    wavelength,
                                                    new Reflectance(pe.PhysicalEvent.Reflectance, pe.PhysicalEvent.Status).ToString(),
                                                    reflectanceVerdict,
                                                    string.Empty,
                                                    Kernos.Unit.dB));
                    }
                }
            }
            else // add only worst values
            {
                // Thresholds and the row label here come from the worst-loss event's wavelength,
                // which can differ from the worst-reflectance wavelength used below.
                var thresholdValidator = thresholdsValidator.GetValidator(olmPEWithWorstLoss.Wavelength);
                var wavelength = new Wavelength(olmPEWithWorstLoss.Wavelength).ToString("N");
                if (linkElement.Type != LinkElementType.EndReflection && linkElement.Type != LinkElementType.ModuleReflection)
                {
                    details.LossValues.Add(
                                            new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                wavelength,
                                                new Loss(olmPEWithWorstLoss.PhysicalEvent.Loss, olmPEWithWorstLoss.PhysicalEvent.Status).ToString(),
                                                thresholdValidator.ValidateLoss(parentlinkElement, subLinkElement, olmPEWithWorstLoss.PhysicalEvent.Loss).ToTestVerdict(),
                                                string.Empty,
                                                Kernos.Unit.dB));
                }
                // A sub-element can have a worst loss without a worst reflectance; in that case
                // only the loss row is produced.
                if (olmPEWithWorstReflectance != null && linkElement.Type != LinkElementType.AttenuatingSplice && linkElement.Type != LinkElementType.NoReflection && linkElement.Type != LinkElementType.ModuleReflection)
                {
                    // Thresholds switch to the worst-reflectance wavelength. The row label also
                    // uses the worst-reflectance wavelength.
                    thresholdValidator = thresholdsValidator.GetValidator(olmPEWithWorstReflectance.Wavelength);
                    details.ReflectanceValues.Add(
                                            new Tuple<string, string, TestVerdict, string, Kernos.Unit>(
                                                new Wavelength(olmPEWithWorstReflectance.Wavelength).ToString("N"),
                                                new Reflectance(olmPEWithWorstReflectance.PhysicalEvent.Reflectance, olmPEWithWorstReflectance.PhysicalEvent.Status).ToString(),
                                                thresholdValidator.ValidateReflectance(parentlinkElement, subLinkElement, olmPEWithWorstReflectance.PhysicalEvent.Reflectance, (olmPEWithWorstReflectance.PhysicalEvent.Status & OtdrStatus.EstimationUsed) == OtdrStatus.EstimationUsed).ToTestVerdict(),
                                                string.Empty,
                                                Kernos.Unit.dB));

                }
            }
            return details;

        }
    }
}
