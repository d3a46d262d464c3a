/*
 * Shows a CustomRadioButton as a native Android RadioButton and keeps Checked and Text in step
 * both ways. Native check changes are written to the element, and element property changes are
 * copied to the native button.
 */
using Android.Content;
using Android.Interpolators;
using Android.Runtime;
using Android.Text;
using Android.Widget;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RadioButton = Android.Widget.RadioButton;

namespace Ralsanex.TestFlowNGMobile.App.CustomControlRenderer
{
    public class RadioButtonRenderer : ViewRenderer<CustomRadioButton, RadioButton>
    {
        /// <summary>
        /// These must match the element's property names, which ElementOnPropertyChanged compares
        /// against.
        /// </summary>
        const string Checked = "Checked";
        const string Text = "Text";

        public RadioButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomRadioButton> e)
        {
            base.OnElementChanged(e);

            // Unsubscribing the old element stops it from updating this control after the renderer
            // moves to a new element.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= ElementOnPropertyChanged;
            }

            // The native button is built once and reused for later elements.
            if (Control == null)
            {
                RadioButton radButton = new RadioButton(Context);
                radButton.CheckedChange += radButton_CheckedChange;
                radButton.Ellipsize = TextUtils.TruncateAt.End;
                radButton.SetMaxLines(1);
                SetNativeControl(radButton);
            }

            Control.Text = e.NewElement.Text;
            Control.Checked = e.NewElement.Checked;
            Element.PropertyChanged += ElementOnPropertyChanged;
        }

        private void radButton_CheckedChange(object sender, RadioButton.CheckedChangeEventArgs e)
        {
            // This raises the element's Checked change, which sets Control.Checked to the value it
            // already holds, so the round trip stops there.
            Element.Checked = e.IsChecked;
           
        }

        private void ElementOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case Checked:
                    Control.Checked = Element.Checked;
                    break;
                case Text:
                    Control.Text = Element.Text;
                    break;
            }
        }
    }
}
