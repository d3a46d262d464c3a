/*
 * Code-behind for a Xamarin.Forms view that labels its sections from localized resources and
 * checks two numeric entries as the user types. The view model comes from the binding context and
 * is used to judge all-zero input and to add result rows. Each text handler drops a keystroke that
 * breaks the allowed shape, caps the number at five digits, then colors the entry red or black.
 */
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualResultView : ContentView
    {

        /// <summary>
        /// Null until the binding context is a ManualResultViewModel.
        /// </summary>
        ManualResultViewModel manualResultViewModel;
        public ManualResultView()
        {
            InitializeComponent();

            SectionInformation.Title = Opm.Resources.Resources.ManualResultInformation;
            SectionResult.Text = Opm.Resources.Resources.ManualResultSectionResultTitle;

            cellResultType.Text = Opm.Resources.Resources.ManualResultType;

            addValue.Text = Opm.Resources.Resources.ManualResultAddValue;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as cast gives null for any other context type.
            manualResultViewModel = BindingContext as ManualResultViewModel;
        }

        void PowerLossEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (!String.IsNullOrEmpty(e.NewTextValue))
            {
                // Allows an optional > or <, an optional minus, digits and at most two decimals
                // after a comma or dot, so "12.345" becomes "12.34". Setting Text raises this
                // handler again with the shorter value.
                if (!Regex.IsMatch(e.NewTextValue, @"^[><]?[\-]?\d*([\,\.]\d{0,2})?$"))
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                    return;
                }

                // Counts only digits, so "123456" becomes "12345", and "12345.6" loses the 6 and
                // then the trailing dot.
                if (RemoveSpecialCharacter(e.NewTextValue).Length > 5)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1).TrimEnd('.').TrimEnd(',');
                }

                // Needs at least one digit before any separator, so "-", ">" or ".5" turn red.
                if (!Regex.IsMatch(entry.Text, @"^[><]?[\-]?\d+([\,\.]\d{0,2})?$"))
                {
                    entry.TextColor = Color.Red;
                }
                else
                {
                    // Input made only of zeros, such as "0" or "-0.00", stays black only when the
                    // view model's HandleZeros returns "0" for the new text.
                    if (Regex.IsMatch(entry.Text, @"^[><]?[\-]?[0]+([\,\.][0]{0,2})?$"))
                    {
                        if (manualResultViewModel.HandleZeros(e.NewTextValue) != "0")
                        {
                            entry.TextColor = Color.Red;
                        }
                        else
                        {
                            entry.TextColor = Color.Black;
                        }
                    }
                    else
                    {
                        entry.TextColor = Color.Black;
                    }
                }
            }
        }

        void ReferenceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (!String.IsNullOrEmpty(e.NewTextValue))
            {
                // Same steps as the power loss handler, but without the > or < prefix.
                if (!Regex.IsMatch(e.NewTextValue, @"^[\-]?\d*([\,\.]\d{0,2})?$"))
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                    return;
                }

                if (RemoveSpecialCharacter(e.NewTextValue).Length > 5)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1).TrimEnd('.').TrimEnd(',');
                }

                if (!Regex.IsMatch(entry.Text, @"^[\-]?\d+([\,\.]\d{0,2})?$"))
                {
                    entry.TextColor = Color.Red;
                }
                else
                {
                    if (Regex.IsMatch(entry.Text, @"^[><]?[\-]?[0]+([\,\.][0]{0,2})?$"))
                    {
                        if (manualResultViewModel.HandleZeros(e.NewTextValue) != "0")
                        {
                            entry.TextColor = Color.Red;
                        }
                        else
                        {
                            entry.TextColor = Color.Black;
                        }
                    }
                    else
                    {
                        entry.TextColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Whatever is left of accepted input is digits, so the length is the digit count.
        /// </summary>
        string RemoveSpecialCharacter(string value)
        {
            return value.Replace(">", "").Replace("<", "").Replace(".", "").Replace(",", "").Replace("-", "");
        }

        void AddValueTapGesture(object sender, EventArgs e)
        {
            manualResultViewModel?.AddNewResultCommand.Execute(null);
            // Scrolls with animation to the last row, the one the add command just appended.
            FocusResult(manualResultViewModel?.ManualResultModelCollection.LastOrDefault(), true);
        }

        public void FocusResult(Model.ManualResult manualResult, bool animation = false)
        {
            ReadingListView.ScrollTo(manualResult, ScrollToPosition.MakeVisible, animation);
        }
    }
}
