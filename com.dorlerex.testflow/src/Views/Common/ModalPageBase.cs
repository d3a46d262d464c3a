/*
 * Wraps a given view in an inner content page that is the root of a navigation page and is shown
 * modally. The public constructors build that inner page and pass it to a private constructor,
 * which decides whether a navigation bar with a Done toolbar item is shown. Callers attach
 * behaviour through CloseCommand and AddLeftButton. Back navigation does nothing and is refused
 * unless a subclass overrides it.
 */
using System;
using System.Windows.Input;
using Ralsanex.TestFlowNGMobile.App.Definitions;
using Ralsanex.TestFlowNGMobile.App.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.App.Views.Components.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Ralsanex.TestFlowNGMobile.App.Views.Common
{
    public abstract class ModalPageBase : CustomNavigationPage, IGoBackPage, IValidateGoBackPage
    {
        private readonly MyPrivateModalPage _modalPage;
        private readonly ToolbarItem _doneButton;

        protected ModalPageBase(View modalView, string title, bool createToolBar, Color toolbarColor, Color barTextColor, Color backgroundColor) 
            :this(new MyPrivateModalPage(modalView, title, backgroundColor), createToolBar, toolbarColor, barTextColor)
        {
            ModalView = modalView;
        }

        /// <summary>
        /// A modal page without toolbar, title or close command.
        /// </summary>
        protected ModalPageBase(View modalView)
            : this(new MyPrivateModalPage(modalView), false, CustomNavigationPage.DefaultBarColor, Color.White)
        {
            ModalView = modalView;
        }

        /// <summary>
        /// Navigation bar visibility is an attached property of the inner page, not of this
        /// navigation page, so both branches set it on _modalPage.
        /// </summary>
        private ModalPageBase(MyPrivateModalPage modalPage, bool createToolBar, Color toolbarColor, Color barTextColor) : base(modalPage, barTextColor)
        {
            _modalPage = modalPage;
            BackgroundColor = Color.White;

            if (!createToolBar)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(_modalPage, false);
                // Returning here leaves _doneButton unassigned, so no Done item is created.
                return;
            }

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(_modalPage, true);

            BarBackgroundColor = toolbarColor;

            _doneButton = new ToolbarItem
            {
                Icon = "ic_tfm_close.png",
                Text = MobileResources.ResourceTestFlowMobile.GENERAL_DONE
            };

            ToolbarItems.Add(_doneButton);
        }

        public ToolbarItem LeftButton { get; private set; }

        /// <summary>
        /// Left empty so subclasses can override it.
        /// </summary>
        public virtual void GoBack()
        {
            
        }

        /// <summary>
        /// Returns false by default; subclasses override it to allow going back.
        /// </summary>
        public virtual bool CanGoBack()
        {
            return false;
        }


        /// <summary>
        /// Reads and writes the Command of the Done toolbar item created in the constructor.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _doneButton.Command; }
            set { _doneButton.Command = value; }
        }

        public View ModalView { get; private set; }

        protected class MyPrivateModalPage : ContentPage
        {
            public MyPrivateModalPage(View modalView)
                :this(modalView, string.Empty, Color.White)
            {
               
            }

            public MyPrivateModalPage(View modalView, string title, Color backgroundColor)
            {
                // Keeps the modal content inside the iOS safe area insets.
                On<iOS>().SetUseSafeArea(true);

                BackgroundColor = backgroundColor;
                Title = title;
                Content = modalView;
            }
        }

        /// <summary>
        /// Reuses one ToolbarItem across calls, overwriting its command, text and icon. The
        /// Contains check adds it only once, after the Done item, so repeated calls never duplicate
        /// it.
        /// </summary>
        protected void AddLeftButton(ICommand command, string text, FileImageSource icon)
        {
            if(LeftButton == null)
            {
                LeftButton = new ToolbarItem();
            }
            LeftButton.Command = command;
            LeftButton.Text = text;
            LeftButton.Icon = icon;
            if (!ToolbarItems.Contains(LeftButton))
            {
                ToolbarItems.Add(LeftButton);
            }
        }
    }
}
