/*
 * Builds an abstract modal page that shows a view model's attachments and, below the list, a
 * footer with tappable entries for adding a file, a library photo (iOS only) and a camera photo.
 * Each tap first checks that the synchronization service is online, then assigns a callback to a
 * permission observer and asks the permissions handler to validate it. File picks finish here and
 * go to the subclass's SaveInCacheAndUpload, while the photo and camera flows end in abstract
 * callbacks that can use the protected pick, size-check and delete helpers. The file-access
 * observer is shared, so the file flow and the camera flow each overwrite its callback and the
 * last assignment decides which one runs.
 */
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Permissions;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Attachments
{
    public abstract class BaseAttachmentsPage : ModalPageBase
    {
        /// <summary>
        /// The outer gray stack holds a light gray stack that wraps the attachment list, so the
        /// list fills the whole modal area.
        /// </summary>
        private class AttachmentModalView : StackLayout
        {
            private AttachmentListViewCell<AttachedFileLabelCell> attachmentList;

            public AttachmentModalView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;

                BackgroundColor = Color.FromHex("#999999");
                Spacing = 1;

                attachmentList = new AttachmentListViewCell<AttachedFileLabelCell>()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var stackAttachments = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.LightGray,
                    Children = { attachmentList }
                };
                Children.Add(stackAttachments);
            }

            /// <summary>
            /// Write-only, it forwards to the ListView's Footer, so the page's add-entry grid sits
            /// after the last attachment and scrolls with the list.
            /// </summary>
            public object AttachmentFooter
            {
                set => attachmentList.Footer = value;
            }
        }

        /// <summary>
        /// The library-photo entry reuses this same icon as the file entry; only the camera entry
        /// has its own image.
        /// </summary>
        private const string ADD_ATTACHMENT_IMAGE = "ic_tfm_list_add.png";
        private const string CAMERA_ATTACHMENT_IMAGE = "Camera_Icon.png";
        /// <summary>
        /// The comparison is inclusive: a file of exactly 10485760 bytes (10 × 1024 × 1024) passes,
        /// and one byte more fails.
        /// </summary>
        private const long MAX_SUPPORTED_ATTACHMENT_SIZE = 10485760; //10MB
        /// <summary>
        /// Each observer keeps a single OnPermissionGranted callback, which the tap handlers
        /// replace just before each permission check.
        /// </summary>
        private readonly PermissionFileAccessObserver permissionFileAccessObserver;
        private readonly PermissionPhotosObserver permissionPhotosObserver;
        private readonly PermissionCameraObserver permissionCameraObserver;
        private readonly TestFlowDialogService dialogService;

        public BaseAttachmentsPage(PermissionFileAccessObserver permissionFileAccessObserver,
                                   PermissionPhotosObserver permissionPhotosObserver,
                                   PermissionCameraObserver permissionCameraObserver,
                                   TestFlowDialogService dialogService,
                                   CloseModalPageCommand closeCommand,                                    
                                   string title) : base(new AttachmentModalView(), title, true, CustomNavigationPage.AlternateBarColor, Color.White, Color.White)
        {
            CloseCommand = closeCommand;

            Effects.Add(new SafeAreaPaddingEffect(this, false));

            this.permissionFileAccessObserver = permissionFileAccessObserver;
            this.permissionPhotosObserver = permissionPhotosObserver;
            this.permissionCameraObserver = permissionCameraObserver;
            this.dialogService = dialogService;

            // Android gets a left margin of 8 and other platforms -5; this is used only by the two
            // lower border lines.
            int ABViewPosition = Ralsanex.Mvvm.RunningDevice.Current.OsVersion == Ralsanex.Mvvm.PlatformOS.Android ? 8 : -5;

            // Column 0 (Auto) holds the icons and column 1 (Star) the labels; rows 0 to 6 receive
            // content, and on non-iOS platforms only rows 1, 4, 5 and 6 are filled.
            var FooterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 8,
                Padding = (Device.RuntimePlatform == Device.iOS) ? new Thickness(8, 0, 0, 10) : new Thickness(5, 10, 0, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The first two borders stay null unless the platform is iOS; only the third is
            // assigned on every platform.
            BoxView BorderLineOne = null;
            BoxView BorderLinetwo = null;
            BoxView BorderLinethree = null;


            if (Device.RuntimePlatform == Device.iOS)
            {
                BorderLineOne = new BoxView
                {
                    HeightRequest = 0.6,
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(8, 0, 0, 0)
                };
                // Spanning both columns makes the separator run under the icon and the label.
                FooterGrid.Children.Add(BorderLineOne, 0, 0);
                Grid.SetColumnSpan(BorderLineOne, 2);
            }

            //Tap event
            var tapAddAttachment = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // This single recognizer is attached to the icon, the label and the label's stack, so
            // a tap on any of them starts the file-attachment flow.
            tapAddAttachment.Tapped += AddAttachment_Clicked;



            var ImageAddAttachment = new Image
            {
                Source = ADD_ATTACHMENT_IMAGE,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(8, 0, 0, 0)
            };

            ImageAddAttachment.GestureRecognizers.Add(tapAddAttachment);

            FooterGrid.Children.Add(ImageAddAttachment, 0, 1);

            var labelAddAttachment = new Label
            {
                Text = ResourceTestFlowMobile.ADD_FILE_ATTACHMENT_TITLE,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(16, 12, 10, 10) : new Thickness(16, 3, 10, 0),
                FontSize = 16
            };

            // The label also sits inside stackAttachmentLabel, which gets the same recognizer
            // below, so the whole right-hand cell responds to taps.
            labelAddAttachment.GestureRecognizers.Add(tapAddAttachment);

            StackLayout stackAttachmentLabel = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { labelAddAttachment }
            };

            stackAttachmentLabel.GestureRecognizers.Add(tapAddAttachment);

            FooterGrid.Children.Add(stackAttachmentLabel, 1, 1);

            // The library-photo entry and the separator above it exist only on iOS; on other
            // platforms rows 2 and 3 have no children.
            if (Device.RuntimePlatform == Device.iOS) {
            
                BorderLinetwo = new BoxView
                {
                    HeightRequest = 0.6,
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(8, 0, 0, 0)
                };

                FooterGrid.Children.Add(BorderLinetwo, 0, 2);
                Grid.SetColumnSpan(BorderLinetwo, 2);


                //Tap event
                var tapAddPhotoAttachment = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // Routes taps to AddPhotoAttachment_Clicked, which ends in the subclass's
                // OnPhotoAttachmentPermissionGranted.
                tapAddPhotoAttachment.Tapped += AddPhotoAttachment_Clicked;

                var ImageAddPhotoAttachment = new Image
                {
                    Source = ADD_ATTACHMENT_IMAGE,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(8, 0, 0, 0)
                };

                ImageAddPhotoAttachment.GestureRecognizers.Add(tapAddPhotoAttachment);

                FooterGrid.Children.Add(ImageAddPhotoAttachment, 0, 3);

                var labelAddPhotoAttachment = new Label
                {
                    Text = ResourceTestFlowMobile.ADD_PHOTO_ATTACHMENT_TITLE,
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(16, 12, 10, 10),
                    FontSize = 16
                };

                labelAddPhotoAttachment.GestureRecognizers.Add(tapAddPhotoAttachment);

                StackLayout stackAttachmentPhotoLabel = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { labelAddPhotoAttachment }
                };

                stackAttachmentPhotoLabel.GestureRecognizers.Add(tapAddPhotoAttachment);

                FooterGrid.Children.Add(stackAttachmentPhotoLabel, 1, 3);
            }

            // This separator is added on every platform at row 4, and its left margin comes from
            // the platform-dependent ABViewPosition.
            BorderLinethree = new BoxView
            {
                HeightRequest = 0.45,
                BackgroundColor = Color.LightGray,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(ABViewPosition, 0, 0, 0)
            };
            FooterGrid.Children.Add(BorderLinethree, 0, 4);
            Grid.SetColumnSpan(BorderLinethree, 2);

            //Tap event
            var tapAddCameraAttachment = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The camera entry starts a two-step chain: camera permission first, then file-access
            // permission.
            tapAddCameraAttachment.Tapped += AddCameraAttachment_Clicked;

            var ImageAddCameraAttachment = new Image
            {
                Source = CAMERA_ATTACHMENT_IMAGE,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(8, 0, 0, 0)
            };

            ImageAddCameraAttachment.GestureRecognizers.Add(tapAddCameraAttachment);

            FooterGrid.Children.Add(ImageAddCameraAttachment, 0, 5);

            var labelAddCameraAttachment = new Label
            {
                Text = ResourceTestFlowMobile.ADD_CAMERA_ATTACHMENT_TITLE,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(16, 12, 10, 10) : new Thickness(16, 3, 10, 3),
                FontSize = 16
            };

            labelAddCameraAttachment.GestureRecognizers.Add(tapAddCameraAttachment);

            StackLayout stackAttachmentCameraLabel = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = (Device.RuntimePlatform == Device.iOS) ? new Thickness(0, 0, 0, 0) : new Thickness(0, 10, 0, 10),
                Children = { labelAddCameraAttachment }
            };

            stackAttachmentCameraLabel.GestureRecognizers.Add(tapAddCameraAttachment);

            FooterGrid.Children.Add(stackAttachmentCameraLabel, 1, 5);

            var BorderLinefour = new BoxView
            {
                HeightRequest = 0.6,
                BackgroundColor = Color.LightGray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(ABViewPosition, 0, 0, 0)
            };
            FooterGrid.Children.Add(BorderLinefour, 0, 6);
            Grid.SetColumnSpan(BorderLinefour, 2);

            // Set last, after every row is filled; the setter hands the grid to the list as its
            // footer.
            AttachmentFooter = FooterGrid;
        }

        /// <summary>
        /// Always allows navigation back; before that, a bound BaseAttachmentsViewModel is asked to
        /// update its attachment, while any other binding context skips that step.
        /// </summary>
        public override bool CanGoBack() {
            if (BindingContext is BaseAttachmentsViewModel attachmentsViewModel) {
                attachmentsViewModel.UpdateAttachment();
            }

            return true;
        }

        /// <summary>
        /// Runs the CloseCommand given to the constructor with a null parameter.
        /// </summary>
        public override void GoBack() => CloseCommand.Execute(null);

        /// <summary>
        /// Called with the result of the photos permission check started by
        /// AddPhotoAttachment_Clicked; the subclass must handle both granted and denied.
        /// </summary>
        public abstract void OnPhotoAttachmentPermissionGranted(bool permissionGranted);

        /// <summary>
        /// Reached only after camera permission was granted and the online check passed again; it
        /// receives the result of the file-access check.
        /// </summary>
        public abstract void OnCameraPhotoAttachmentFilePermissionGranted(bool permissionGranted);

        /// <summary>
        /// Receives a non-null file picked through the file-access flow; the subclass decides how
        /// to store it and upload it.
        /// </summary>
        public abstract void SaveInCacheAndUpload(FileData fileData);

        public object AttachmentFooter
        {
            // Throws InvalidCastException if ModalView is anything other than an
            // AttachmentModalView.
            set => ((AttachmentModalView)ModalView).AttachmentFooter = value;
        }

        /// <summary>
        /// Any exception from the existence check or the delete is swallowed, so a failed delete
        /// leaves the file in place with no error reported.
        /// </summary>
        protected void DeleteFile(string fileToDelete) {
            try {
                if (File.Exists(fileToDelete)) {
                    File.Delete(fileToDelete);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// FileInfo reads the size on disk when Length is read; with a 10485760-byte limit, a 12 MB
        /// photo returns false and a 3 MB file returns true.
        /// </summary>
        protected bool ValidateAttachmentSize(string attachmentFilePath)
        {
            var fileInfo = new System.IO.FileInfo(attachmentFilePath);
            return (fileInfo.Length <= MAX_SUPPORTED_ATTACHMENT_SIZE);
        }

        /// <summary>
        /// Returns null in two shown cases: picking is not supported (after a storage-access
        /// dialog), or the plugin throws InvalidOperationException (after a plugin-error dialog).
        /// Callers must check for null.
        /// </summary>
        protected async Task<MediaFile> SelectPhotoAttachment()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                dialogService.ShowDialog(DialogMessage.AttachmentUploadAccessExternalStorage);
                return null;
            }

            MediaFile mediaFile = null;

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the dialog and the
                // caller's UI work after the await stay on the UI thread.
                mediaFile = await CrossMedia.Current.PickPhotoAsync().ConfigureAwait(true);
            }
            catch (InvalidOperationException)
            {
                dialogService.ShowDialog(DialogMessage.AttachmentCameraPluginException);
            }

            return mediaFile;
        }

        protected async Task<MediaFile> SelectCameraPhotoAttachment()
        {
            // Initialize must finish before IsCameraAvailable and IsTakePhotoSupported are read,
            // or those flags may not reflect the device.
            await CrossMedia.Current.Initialize().ConfigureAwait(true);

            MediaFile mediaFile = null;

            // Unlike the library path, a missing camera or unsupported capture returns null
            // without showing any dialog.
            if ((!CrossMedia.Current.IsCameraAvailable) || (!CrossMedia.Current.IsTakePhotoSupported))
            {
                return null;
            }

            try
            {
                // RotateImage = false asks the plugin to keep the captured image as it is, without
                // rotating it.
                mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions() { RotateImage = false }).ConfigureAwait(true);
            }
            catch (InvalidOperationException)
            {
                dialogService.ShowDialog(DialogMessage.AttachmentCameraPluginException);
            }

            return mediaFile;
        }

        /// <summary>
        /// Shows the server-connection dialog and returns false when offline, so every add flow
        /// stops before any permission prompt.
        /// </summary>
        protected bool ValidateOnlineStatus()
        {
            if (SynchronizationService.Instance.Online)
            {
                return true;
            }

            dialogService.ShowDialog(DialogMessage.AttachmentUploadServerConnectionError);
            return false;
        }

        private void AddAttachment_Clicked(object sender, EventArgs e)
        {
            if (ValidateOnlineStatus())
            {
                // Setting the callback right before validation matters because the camera flow
                // reuses this observer with a different callback.
                permissionFileAccessObserver.OnPermissionGranted = OnAttachmentPermissionGranted;
                PermissionsHandler.Current.ValidateObserverPermission(permissionFileAccessObserver);
            }

        }

        /// <summary>
        /// The permission callback may arrive off the UI thread, so the whole pick-and-upload
        /// sequence is marshalled through TaskRunner onto the UI thread.
        /// </summary>
        private void OnAttachmentPermissionGranted(bool permissionGranted)
        {

            TaskRunner.Current.RunOnUiThread(async () =>
            {
                if (permissionGranted)
                {
                    // A null result (picker failure, or no file returned) skips the upload without
                    // a further message, since SelectAttachment already showed its error.
                    var taskResult = await SelectAttachment().ConfigureAwait(true);
                    if (taskResult != null)
                    {
                        SaveInCacheAndUpload(taskResult);
                    }
                }
                else
                {
                    dialogService.ShowDialog(DialogMessage.AttachmentUploadAccessExternalStorage);
                }
            });
        }

        private void AddPhotoAttachment_Clicked(object sender, EventArgs e)
        {
            if (ValidateOnlineStatus())
            {
                // Hands control to the subclass's OnPhotoAttachmentPermissionGranted, which
                // receives both granted and denied results.
                permissionPhotosObserver.OnPermissionGranted = OnPhotoAttachmentPermissionGranted;
                PermissionsHandler.Current.ValidateObserverPermission(permissionPhotosObserver);
            }

        }

        private void AddCameraAttachment_Clicked(object sender, EventArgs e) {

            if (ValidateOnlineStatus()) {
                permissionCameraObserver.OnPermissionGranted = OnCameraPermissionGranted;
                PermissionsHandler.Current.ValidateObserverPermission(permissionCameraObserver);
            }

        }

        /// <summary>
        /// Denial of camera access shows the photos-access dialog; when granted, online status is
        /// checked again because time may have passed while the permission prompt was open.
        /// </summary>
        private void OnCameraPermissionGranted(bool permissionGranted) {
            if (permissionGranted) {
                if (ValidateOnlineStatus()) {
                    // Reassigns the shared file-access observer's callback, replacing
                    // OnAttachmentPermissionGranted if the file flow set it earlier.
                    permissionFileAccessObserver.OnPermissionGranted = OnCameraPhotoAttachmentFilePermissionGranted;
                    PermissionsHandler.Current.ValidateObserverPermission(permissionFileAccessObserver);
                }
            }
            else {
                dialogService.ShowDialog(DialogMessage.CameraAttachmentUploadAccessPhotos);
            }
        }

        /// <summary>
        /// Any exception from the picker is caught and shown as a choose-file error, and null is
        /// returned; a successful pick returns the plugin's FileData.
        /// </summary>
        private async Task<FileData> SelectAttachment()
        {
            FileData fileData = null;

            try
            {
                fileData = await CrossFilePicker.Current.PickFile().ConfigureAwait(true);
            }
            catch (Exception)
            {
                dialogService.ShowDialog(DialogMessage.AttachmentUploadChooseFileError);
            }

            return fileData;
        }
    }
}
