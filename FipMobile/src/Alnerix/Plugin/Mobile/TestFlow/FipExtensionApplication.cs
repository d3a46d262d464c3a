/*
 * Subclasses FipApplication without adding behaviour. The constructor passes the IoC container and
 * binding overrides straight to the base, so the resulting application is shaped entirely by what
 * the caller supplies.
 */
using Fip.App;
using FipApp.States;
using FipMobile.Files.Report;
using FipMobile.UiNew;
using FipMobile.UiNew.Pages;
using FipMobile.UiNew.UiLogic;
using FipMobile.UiNew.UiLogic.Result;
using FipMobile.UiNew.UiLogic.Results.Result;
using Ralsanex.Fip.Models;
using Ralsanex.Fip.Resources.Files;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Fip.ViewModels.ViewModels.Report;
using Ralsanex.Fip.ViewModels.ViewModels.Transform;
using Ralsanex.Mvvm;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class FipExtensionApplication : FipApplication
    {
        public FipExtensionApplication(IIoc container, BindingOverrides overrides) : base(container, overrides)
        {
        }
    }
}
