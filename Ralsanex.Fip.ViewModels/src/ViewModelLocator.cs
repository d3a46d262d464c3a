/*
 * Keeps one shared ViewModelLocator, created from an IIoc kernel by the first Init call and read
 * through Current.
 */
using Ralsanex.Mvvm;


namespace Ralsanex.Fip.ViewModels.ViewModels
{
    public class ViewModelLocator : ViewModelFactory 
    {
        ViewModelLocator(IIoc kernel) : base(kernel) 
        {
        }

        public static ViewModelLocator Current { get; private set; }

        public static void Init(IIoc kernel)
        {
            // Later calls keep the first kernel's locator.
            if (Current != null) return;

            Current = new ViewModelLocator(kernel);
        }
    }
}
