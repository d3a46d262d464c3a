/*
 * Tests the link-element rules over one fixed measurement built by Measurement(): MeasureCore
 * navigation and selection, the verdicts ThresholdsValidator gives from the OTDR thresholds, and
 * the overview list built from a MeasureCore. The storage tests save and reload measurements
 * through OlxStorage and JsonStorage, including an object-typed property, short property names
 * from a name lookup, and escaped strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.Kernos;
using Ralsanex.Kernos.Threshold;
using Ralsanex.Olm;
using Ralsanex.Olm.Json;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Encoding;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.Otdr.Threshold;
using Ralsanex.Otdr.Value;
using Xunit;

namespace TestFlowMobile.Tests.Olx
{
    /// <summary>
    /// The rules of 008 over the 025 measurement model: element navigation, verdicts from the thresholds, and storage.
    /// </summary>
    public class OlxCoreRulesTests
    {
        /// <summary>
        /// Each element gets one physical event at 1310 nm carrying the given loss, reflectance and
        /// event status; reflectance defaults to -60 dB, well under the -40 dB threshold.
        /// </summary>
        private static LinkElement Element(LinkElementType type, double position, double loss, double reflectance = -60,
            LinkElementStatus status = LinkElementStatus.None, bool hidden = false, OtdrStatus eventStatus = OtdrStatus.None)
        {
            var element = new LinkElement { Type = type, Position = position, Status = status, Hidden = hidden };
            element.PhysicalEvents.Add(new OlmPhysicalEvent { Wavelength = 1310, PhysicalEvent = new PhysicalEvent { Loss = loss, Reflectance = reflectance, Status = eventStatus } });
            return element;
        }

        /// <summary>Start connector, failing connector (1.1 dB), hidden splice, passing splice, failing connector, end.</summary>
        private static OlmMeasurement Measurement()
        {
            var measurement = new OlmMeasurement { LinkLength = 5000 };
            // The threshold has no wavelength, so it applies to every wavelength: connector loss
            // 0.75 dB, splice loss 0.3 dB, reflectance -40 dB, span length 100 to 10000 m and span
            // ORL 27 dB.
            measurement.Thresholds.Otdr.Add(new BasicThreshold
            {
                ConnectorLoss = new ThresholdValue(0.75),
                SpliceLoss = new ThresholdValue(0.3),
                Reflectance = new ThresholdValue(-40),
                MinimumSpanLength = new ThresholdValue(100),
                MaximumSpanLength = new ThresholdValue(10000),
                SpanOrl = new ThresholdValue(27)
            });
            // Indexes used below: 0 launch at -150 m, 1 start at 0, 2 connector at 1000 (1.1 dB >
            // 0.75, fails), 3 hidden splice at 1500, 4 splice at 2000 (0.1 dB, passes), 5
            // connector at 3000 (loss passes, but -35 dB reflectance is above -40, fails), 6 end
            // at 5000.
            measurement.LinkElements.AddRange(new[]
            {
                Element(LinkElementType.Launch, -150, double.NaN, status: LinkElementStatus.OutFromLink),
                Element(LinkElementType.Connector, 0, 0.3, status: LinkElementStatus.OnLinkStart),
                Element(LinkElementType.Connector, 1000, 1.1),
                Element(LinkElementType.Splice, 1500, 0.9, hidden: true),
                Element(LinkElementType.Splice, 2000, 0.1),
                Element(LinkElementType.Connector, 3000, 0.2, reflectance: -35),
                Element(LinkElementType.Connector, 5000, 0.4, status: LinkElementStatus.OnLinkEnd)
            });
            return measurement;
        }

        [Fact]
        public void Navigation_steps_over_hidden_elements_and_clears_before_the_first()
        {
            var measure = new MeasureCore(Measurement(), null);

            // The first selection is the link-start connector at 0 m, not the launch element at
            // -150 m.
            Assert.Equal(0, measure.SelectedLinkElement.Position);
            measure.SelectNextElement();
            measure.SelectNextElement();
            // From 0, two steps reach 1000 and then 2000; the hidden splice at 1500 is stepped
            // over.
            Assert.Equal(2000, measure.SelectedLinkElement.Position);
            Assert.Equal(1000, measure.PreviousElement.Position);
            measure.TryToSelectSpecificElement(5000);
            Assert.Null(measure.NextElement);
            measure.TryToSelectSpecificElement(0);
            // The launch element still counts as the neighbour before the link start, even though
            // selection never lands on it directly.
            Assert.Equal(-150, measure.PreviousElement.Position);
            measure.SelectPreviousElement();
            measure.SelectPreviousElement();
            // The first step back lands on -150 m; the second step has no element before it, so it
            // clears the selection and the element core.
            Assert.Null(measure.SelectedLinkElement);
            Assert.Null(measure.SelectedLinkElementCore);
        }

        [Fact]
        public void Selection_prefers_failures_in_the_window_then_the_nearest_visible_element_on_the_link()
        {
            var measure = new MeasureCore(Measurement(), null);

            measure.TryToSelectSpecificElement(1600);
            // 1600 m lies 400 m from 2000 and 600 m from 1000; the hidden splice at 1500 is
            // ignored, so 2000 is chosen.
            Assert.Equal(2000, measure.SelectedLinkElement.Position);
            // The failing connector at 1000 m wins over the nearer splice inside the window.
            measure.TryToSelectSpecificElement(System.Tuple.Create(1900.0, 900.0, 2100.0));
            Assert.Equal(1000, measure.SelectedLinkElement.Position);
            // Last failure of the window, or first failure of the link.
            measure.TryToSelectSpecificElement(System.Tuple.Create(0.0, 0.0, 5000.0));
            // Both 1000 and 3000 fail inside the 0 to 5000 m window, and the later of the two is
            // chosen.
            Assert.Equal(3000, measure.SelectedLinkElement.Position);
            measure.TryToSelectSpecificElement(4000, true);
            // With the flag set, 4000 m leads to 1000, the first failing element on the link.
            Assert.Equal(1000, measure.SelectedLinkElement.Position);
            // The launch cable element lies off the link and is never picked.
            measure.TryToSelectSpecificElement(-150);
            Assert.Equal(0, measure.SelectedLinkElement.Position);
        }

        [Fact]
        public void Element_core_gives_verdict_and_distances_to_its_neighbours()
        {
            var measure = new MeasureCore(Measurement(), null);
            measure.TryToSelectSpecificElement(2000);

            var core = measure.SelectedLinkElementCore;

            Assert.Equal(TestVerdict.Pass, core.TestVerdict);
            // Both neighbours lie 1000 m away (1000 and 3000); if the hidden splice counted, the
            // previous distance would be 500 m.
            Assert.Equal(new Distance(1000).ToString("S3", null), core.PreviousElementDistance);
            Assert.Equal(new Distance(1000).ToString("S3", null), core.NextElementDistance);
            measure.TryToSelectSpecificElement(3000);
            // The connector at 3000 fails on reflectance alone, since its 0.2 dB loss is under the
            // 0.75 dB limit.
            Assert.Equal(TestVerdict.Fail, measure.SelectedLinkElementCore.TestVerdict);
            // The mask keeps only the Bulkhead_On bit, so other bits in ImagesCenter do not affect
            // the check.
            Assert.Equal(LinkElementCenterImages.Bulkhead_On, measure.SelectedLinkElementCore.ImagesCenter & LinkElementCenterImages.Bulkhead_On);
        }

        [Fact]
        public void Element_thresholds_follow_the_element_type_and_unchecked_values_have_no_verdict()
        {
            var measurement = Measurement();
            var validator = ThresholdsValidator.Create(measurement).GetValidator(1310);
            // Index 2 is the connector at 1000 m and index 4 the splice at 2000 m.
            var connector = measurement.LinkElements[2];
            var splice = measurement.LinkElements[4];

            Assert.Equal(TestVerdict.Fail, validator.ValidateLoss(connector, 0.8).ToTestVerdict());
            // 0.75 equals the connector limit and passes, so the limit itself is inclusive.
            Assert.Equal(TestVerdict.Pass, validator.ValidateLoss(connector, 0.75).ToTestVerdict());
            // 0.4 dB would pass as a connector loss but fails against the 0.3 dB splice limit, so
            // the element type picks the limit.
            Assert.Equal(TestVerdict.Fail, validator.ValidateLoss(splice, 0.4).ToTestVerdict());
            // No splitter loss threshold is set, so even 10.5 dB yields no verdict.
            Assert.Equal(TestVerdict.Unknown, validator.ValidateLoss(Element(LinkElementType.Splitter, 10, 10.5), 10.5).ToTestVerdict());
            Assert.Equal(TestVerdict.Unknown, validator.ValidateLoss(connector, double.NaN).ToTestVerdict());
            // An estimated reflectance that passes stays a pass (marginal).
            Assert.Equal(MeasureState.PassWithMarginal, validator.ValidateReflectance(splice, -50, true));
            Assert.Equal(TestVerdict.Fail, validator.ValidateReflectance(splice, -39, false).ToTestVerdict());
            measurement.Thresholds.Otdr[0].ConnectorLoss.Applicable = false;
            // The validator made before this change reports it, so 5 dB, far above the limit, now
            // gives no verdict.
            Assert.Equal(TestVerdict.Unknown, validator.ValidateLoss(connector, 5).ToTestVerdict());
        }

        [Fact]
        public void Link_thresholds_judge_length_loss_and_orl_per_wavelength()
        {
            var measurement = Measurement();
            measurement.Thresholds.Otdr[0].MaximumSpanLoss = new ThresholdValue(10);
            // Only the 1550 nm threshold has its own wavelength, with a 5 dB span loss limit,
            // against 10 dB on the threshold for every wavelength.
            measurement.Thresholds.Otdr.Add(new BasicThreshold { Wavelength = 1550, MaximumSpanLoss = new ThresholdValue(5) });
            var validator = ThresholdsValidator.Create(measurement);

            // The link is 5000 m, inside 100 to 10000 m.
            Assert.Equal(MeasureState.Pass, ThresholdsValidator.ValidateLinkLength(measurement));
            Assert.Equal(MeasureState.UncheckedFailLt, validator.ValidateLinkLength(50, ValueAccuracy.None));
            // 50 m is under the 100 m minimum and 12000 m is over the 10000 m maximum, and each
            // gives its own state.
            Assert.Equal(MeasureState.UncheckedFailGt, validator.ValidateLinkLength(12000, ValueAccuracy.None));
            Assert.Equal(MeasureState.None, ThresholdsValidator.ValidateLinkLength(null));
            // 1550 nm has its own thresholds; 1310 nm takes those given for every wavelength.
            Assert.Equal(TestVerdict.Fail, validator.GetValidator(1550).ValidateLinkLoss(7).ToTestVerdict());
            // 7 dB is over the 5 dB limit at 1550 nm but under the 10 dB limit at 1310 nm.
            Assert.Equal(TestVerdict.Pass, validator.GetValidator(1310).ValidateLinkLoss(7).ToTestVerdict());
            // 25 dB ORL is under the 27 dB minimum; 35 dB clears it.
            Assert.Equal(MeasureState.UncheckedFailLt, validator.GetValidator(1310).ValidateLinkOrl(25));
            Assert.Equal(MeasureState.Pass, validator.GetValidator(1310).ValidateLinkOrl(35));
        }

        [Fact]
        public void Overview_marks_failing_and_passing_elements_on_the_link()
        {
            var overview = OverviewUtilities.BuildOverviewElementsList(new MeasureCore(Measurement(), null));

            var verdicts = overview.ElementList.Select(e => (e.Location, e.TestVerdict)).ToList();
            Assert.Contains((1000.0, TestVerdict.Fail), verdicts);
            Assert.Contains((2000.0, TestVerdict.Pass), verdicts);
            // The hidden splice and the launch element off the link are left out of the overview.
            Assert.DoesNotContain(verdicts, v => v.Location == 1500.0 || v.Location == -150.0);
        }

        [Fact]
        public void Measurement_overwritten_through_a_temp_file_reads_back()
        {
            var storage = new Ralsanex.Olx.Core.OlxStorage(new Ralsanex.Olm.OlxStorage());
            var file = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".olx");
            try
            {
                // An empty measurement is written first, so the second save with overwrite on
                // replaces an existing file.
                storage.SaveOlmMeasurement(new OlmMeasurement(), file, true);
                storage.SaveOlmMeasurement(Measurement(), file, true);

                var loaded = storage.LoadOlmMeasurement(file);
                Assert.Equal(7, loaded.LinkElements.Count);
                Assert.Equal(0.75, loaded.Thresholds.Otdr[0].ConnectorLoss.Fail);
                // No .tmp file is left next to the saved file.
                Assert.False(File.Exists(file + ".tmp"));
            }
            finally
            {
                // File.Delete throws on a read-only file, so the attributes are reset first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
        }

        [System.Runtime.Serialization.KnownType(typeof(OlmMeasurement))]
        public class Envelope
        {
            public string Name { get; set; }
            public object Measurement { get; set; }
        }

        [Fact]
        public void Measurement_held_as_object_reads_back_typed_and_other_shapes_are_rejected()
        {
            var jsonStorage = new JsonStorage();
            var file = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".json");
            try
            {
                jsonStorage.SaveToFile(file, new Envelope { Name = "r1", Measurement = Measurement() }, true);
                var envelope = (Envelope)jsonStorage.LoadFromFile(file, typeof(Envelope));
                // The object-typed property comes back as an OlmMeasurement with all seven
                // elements, not as a plain JSON object.
                Assert.Equal(7, Assert.IsType<OlmMeasurement>(envelope.Measurement).LinkElements.Count);

                jsonStorage.SaveToFile(file, Measurement(), true);
                // A file holding a bare measurement does not fit the Envelope shape and is
                // rejected with a JsonException.
                Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => jsonStorage.LoadFromFile(file, typeof(Envelope)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Source_settings_declare_the_units_of_their_stored_numbers()
        {
            // Reads the UnitAttribute declared on the named IAppParametersService property and
            // returns its unit as a string.
            string UnitOf(string property) => Convert.ToString(((UnitAttribute)System.Attribute.GetCustomAttribute(
                typeof(Ralsanex.Olx.Core.Services.IAppParametersService).GetProperty(property), typeof(UnitAttribute))).Unit);

            // The modulation is a frequency in Hz (ModulationSource: CW = 0, 270, 330, 1000, 2000).
            Assert.Equal("Hz", UnitOf("SourceModulationValue"));
            Assert.Equal("nm", UnitOf("SourceWavelength"));
        }

        [Fact]
        public void Escaped_strings_keep_their_backslashes_and_escapes_that_cross_the_writer_buffer()
        {
            // Encoding and then decoding returns the literal backslashes unchanged, so "\n" stays
            // a backslash followed by n.
            Assert.Equal(@"C:\temp\n", Utf8StringEncoding.FromString(Utf8StringEncoding.ToString(@"C:\temp\n")));
            // The escape starts at index 4094 and ends at index 4097, so it runs across the
            // 4096-character mark, and it still decodes to "O".
            Assert.Equal(new string('a', 4094) + "O", Utf8StringEncoding.FromString(new string('a', 4094) + @"\x4f"));
        }

        [Fact]
        public void Encoding_with_a_name_lookup_uses_the_short_names_and_decodes_back()
        {
            var jsonStorage = new JsonStorage();
            var lookup = new PropertyNameLookup();
            // Fills the lookup with short names for the properties of OlmMeasurement; the encode
            // and decode calls below must use this same lookup.
            jsonStorage.FillPropertyNameLookup(lookup, typeof(OlmMeasurement));

            var bytes = jsonStorage.EncodeToBytes(lookup, Measurement());
            var json = bytes.DecodeToString();
            var decoded = (OlmMeasurement)jsonStorage.DecodeToObject(lookup, bytes, typeof(OlmMeasurement));

            Assert.DoesNotContain("\"LinkElements\"", json);
            // The JSON carries the short name for LinkElements in place of the full name.
            Assert.Contains("\"" + lookup.Lookup["LinkElements"] + "\"", json);
            // Element 2 comes back at 1000 m with its 1.1 dB loss.
            Assert.Equal(new[] { 1000.0, 1.1 }, new[] { decoded.LinkElements[2].Position, decoded.LinkElements[2].PhysicalEvents[0].PhysicalEvent.Loss });
        }
    }
}
