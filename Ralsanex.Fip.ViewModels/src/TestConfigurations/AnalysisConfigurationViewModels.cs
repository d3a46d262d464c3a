/*
 * Holds the analysis settings of a test configuration as items the user can view and change. A
 * multi-choice item keeps its choices and current value, and GetViewModel builds a fresh picker
 * whose choices are marked selected by name. On/off settings are plain switches.
 * AnalysisConfigurationViewModel creates every item with fixed choices and defaults, and Validate
 * only raises Validated. A picker keeps its own selection and does not write it back into the
 * item's Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations
{
    /// <summary>
    /// One choice of an analysis configuration item.
    /// </summary>
    public class AnalysisConfigurationItemChoiceViewModel : NotifierObject
    {
        /// <summary>
        /// Set without raising a change, so constructing a choice announces nothing.
        /// </summary>
        private bool _selected;

        public AnalysisConfigurationItemChoiceViewModel(string name, bool selected)
        {
            Name = name;
            _selected = selected;
        }

        public string Name { get; private set; }

        public bool Selected
        {
            get { return _selected; }
            set { ChangeProperty(nameof(Selected), value, ref _selected); }
        }

        /// <summary>
        /// OptionalInfoVisible follows this text, but setting it raises no change for either
        /// property.
        /// </summary>
        public string OptionalInfo { get; set; }

        public bool OptionalInfoVisible
        {
            get { return !string.IsNullOrEmpty(OptionalInfo); }
        }

        public string Image { get; set; }
    }

    /// <summary>
    /// The choices of one item while the user picks among them; exactly one is selected.
    /// </summary>
    public class AnalysisConfigurationItemViewModel
    {
        public AnalysisConfigurationItemViewModel(string title, IEnumerable<string> choices, string selected)
        {
            Title = title;
            // Each choice is compared with the selected value by exact string. ToList builds the
            // choice objects once, so ChangeSelection updates the same objects that later reads of
            // Choices return.
            Choices = choices.Select(choice => new AnalysisConfigurationItemChoiceViewModel(choice, choice == selected)).ToList();
        }

        public string Title { get; private set; }

        public IEnumerable<AnalysisConfigurationItemChoiceViewModel> Choices { get; private set; }

        public void ChangeSelection(string name)
        {
            // Every choice is reset. Example: with SM and MM and the name MM, SM becomes false and
            // MM true; a name matching no choice leaves all unselected.
            foreach (var choice in Choices)
                choice.Selected = choice.Name == name;
        }
    }

    /// <summary>
    /// One setting of the analysis configuration and its possible values.
    /// </summary>
    public class AnalysisConfigurationItem : NotifierObject
    {
        private readonly List<string> _choices;
        private string _value;
        private bool _enabled = true;

        public AnalysisConfigurationItem(string title, IEnumerable<string> choices, string value)
        {
            Title = title;
            // The choices are copied into a list, so every picker gets the same order even if the
            // source sequence changes.
            _choices = choices.ToList();
            _value = value;
        }

        public string Title { get; private set; }

        public bool Visible { get; set; } = true;

        public bool Enabled
        {
            get { return _enabled; }
            set { ChangeProperty(nameof(Enabled), value, ref _enabled); }
        }

        public string Value
        {
            get { return _value; }
            set { ChangeProperty(nameof(Value), value, ref _value); }
        }

        /// <summary>
        /// Each call builds a new picker from the current Value, so a picker opened after Value
        /// changed starts on the new selection.
        /// </summary>
        public AnalysisConfigurationItemViewModel GetViewModel()
        {
            return new AnalysisConfigurationItemViewModel(Title, _choices, Value);
        }
    }

    /// <summary>
    /// An on/off setting. Only TypedValue announces changes; Visible and Enabled are plain
    /// properties.
    /// </summary>
    public class AnalysisConfigurationSwitchViewModel : NotifierObject
    {
        private bool _typedValue;

        public AnalysisConfigurationSwitchViewModel(string title, bool value)
        {
            Title = title;
            _typedValue = value;
        }

        public string Title { get; private set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public bool TypedValue
        {
            get { return _typedValue; }
            set { ChangeProperty(nameof(TypedValue), value, ref _typedValue); }
        }
    }

    /// <summary>
    /// The analysis settings of the selected test configuration; Validate keeps what the user chose.
    /// </summary>
    public class AnalysisConfigurationViewModel : NotifierObject
    {
        public AnalysisConfigurationViewModel()
        {
            // Connector type offers a single choice, so it stays single fiber.
            ConnectorType = new AnalysisConfigurationItem("Connector", new[] { "Single fiber" }, "Single fiber");
            ConnectorFiberType = new AnalysisConfigurationItem("Fiber", new[] { "SM", "MM" }, "SM");
            ConnectorTip = new AnalysisConfigurationItem("Tip", new[] { "UPC", "APC" }, "UPC");
            ConnectorSubType = new AnalysisConfigurationItem("Connector sub type", new[] { "LC", "SC", "FC", "ST" }, "LC");
            KeyOrientation = new AnalysisConfigurationItem("Key orientation", new[] { "Key up", "Key down" }, "Key up");
            FiberArrangement = new AnalysisConfigurationItem("Fiber arrangement", new[] { "Single row", "Two rows" }, "Single row");
            InspectionAnalysis = new AnalysisConfigurationSwitchViewModel("Inspection analysis", true);
            StopOnFirstFail = new AnalysisConfigurationSwitchViewModel("Stop on first fail", false);
            // Visibility is read from EnableContinuityAndPolarityChange once, here. That property
            // always returns true, so this notice starts hidden, and its text is carried as the
            // value with no choices.
            ContinuityAndPolarityNotSupported = new AnalysisConfigurationItem("Continuity and polarity", new string[0], "Continuity and polarity analysis is not supported by the probe") { Visible = !EnableContinuityAndPolarityChange };
            ContinuityAnalysis = new AnalysisConfigurationSwitchViewModel("Continuity analysis", false);
            PolarityAnalysis = new AnalysisConfigurationSwitchViewModel("Polarity analysis", false);
            PolarityExpected = new AnalysisConfigurationItem("Polarity expected", new[] { "Type A", "Type B", "Type C" }, "Type A");
        }

        public event EventHandler Validated;

        public AnalysisConfigurationItem ConnectorType { get; private set; }

        public AnalysisConfigurationItem ConnectorFiberType { get; private set; }

        public AnalysisConfigurationItem ConnectorTip { get; private set; }

        public AnalysisConfigurationSwitchViewModel InspectionAnalysis { get; private set; }

        public AnalysisConfigurationSwitchViewModel StopOnFirstFail { get; private set; }

        public AnalysisConfigurationItem ConnectorSubType { get; private set; }

        public AnalysisConfigurationItem KeyOrientation { get; private set; }

        public AnalysisConfigurationItem FiberArrangement { get; private set; }

        public AnalysisConfigurationItem ContinuityAndPolarityNotSupported { get; private set; }

        public AnalysisConfigurationSwitchViewModel ContinuityAnalysis { get; private set; }

        public AnalysisConfigurationSwitchViewModel PolarityAnalysis { get; private set; }

        public AnalysisConfigurationItem PolarityExpected { get; private set; }

        /// <summary>
        /// Always true, so the inspection settings can always be changed.
        /// </summary>
        public bool EnableInspectionChange
        {
            get { return true; }
        }

        public bool EnableContinuityAndPolarityChange
        {
            get { return true; }
        }

        /// <summary>
        /// Copies nothing; subscribers read the items' current values when Validated fires.
        /// </summary>
        public void Validate()
        {
            Validated?.Invoke(this, EventArgs.Empty);
        }
    }
}
