/*
 * Builds a cell from its XAML layout, sets its ClassId and writes the given text into the label
 * named lblText.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendedViewCell : ViewCell
    {
        public ExtendedViewCell(string LabelText, string ClassId)
        {
            InitializeComponent();
            this.ClassId = ClassId;
            this.FindByName<Label>("lblText").Text = LabelText;
        }
    }
}
