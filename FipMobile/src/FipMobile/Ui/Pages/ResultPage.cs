using FipApp.Commands;
using FipMobile.Ui.Views.Result;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.ViewModels;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.Ui.Pages
{
    /// <summary>
    /// The analysis result of the current test, zone by zone.
    /// </summary>
    class ResultPage : ModalPage
    {
        public ResultPage(CommandFactory commandFactory, ResultViewModel viewModel)
            : base(commandFactory.GetCommand<CloseModalPageCommand>(), Texts.Result, new ScrollView { Content = new ResultView(viewModel, false) })
        {
        }
    }
}
