namespace Ralsanex.TestFlowNGMobile.App.Effects
{
    /// <summary>
    /// A view under the long-press effect that gives the command parameter itself and may also
    /// handle a single click.
    /// </summary>
    public interface ILongPressedEffectView
    {
        object GetCommandParameter();

        bool SupportSingleClick { get; }

        void ExecuteSingleClick();
    }
}
