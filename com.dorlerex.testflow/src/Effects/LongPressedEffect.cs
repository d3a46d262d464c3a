/*
 * Declares a routing effect whose attached Command and CommandParameter properties tell a platform
 * long-press handler which command to run and what to pass it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Effects
{
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// These are attached properties, so any view can carry them, and both default to null.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        /// <summary>
        /// This string must match the id the platform effect is registered under.
        /// </summary>
        public LongPressedEffect() : base("TestFlow.LongPressedEffect")
        {

        }

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(LongPressedEffect.CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(LongPressedEffect.CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject view)
        {
            // Views that implement ILongPressedEffectView supply their own parameter, so a value
            // stored with SetCommandParameter is ignored when reading from them.
            if (view is ILongPressedEffectView ilongPressedEffectView)
                return ilongPressedEffectView.GetCommandParameter();
            else
                return view.GetValue(LongPressedEffect.CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(LongPressedEffect.CommandParameterProperty, value);
        }
    }
}
