/*
 * Lets the user attach a picked document, a gallery photo or a camera photo to a test, and uploads
 * it through TestAttachmentsViewModel. Each source hands a local file path to
 * ValidateAndUploadAttachment on a background thread. That method first makes sure the test still
 * exists and closes the page if it does not. It then checks size, connectivity and name clashes
 * before uploading under a progress indicator. On success the callback only refreshes the
 * attachment list and starts no sync. Either way it deletes the temporary local file afterwards.
 */
using System;
using System.IO;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Permissions;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile.App.Views.Attachments;

public class TestAttachmentsPage: BaseAttachmentsPage
{
    /// <summary>
    /// Held in addition to the base copy so the private upload and result methods can show dialogs
    /// directly.
    /// </summary>
    private readonly TestFlowDialogService dialogService;
    private TestAttachmentsViewModel viewModel;

    public TestAttachmentsPage(PermissionFileAccessObserver permissionFileAccessObserver, 
        PermissionPhotosObserver permissionPhotosObserver,
        PermissionCameraObserver permissionCameraObserver,
        TestFlowDialogService dialogService, CloseTestAttachmentsCommand closeCommand)
        : base(permissionFileAccessObserver, permissionPhotosObserver,
            permissionCameraObserver,
            dialogService, closeCommand, ResourceTestFlowMobile.TESTATTACHMENT)
    {
        this.dialogService = dialogService;
    }
    
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // viewModel becomes null when the binding context is not a TestAttachmentsViewModel. It is
        // used without a null check in every upload path.
        viewModel = BindingContext as TestAttachmentsViewModel;
    }

    public override void SaveInCacheAndUpload(FileData fileData)
    {
        TaskRunner.Current.RunNotOnUiThread(() =>
        {
            // The picked file is copied into the cache directory under its bare name, for example
            // "a/b/notes.txt" becomes CacheDirectory/notes.txt, and an existing copy with that
            // name is overwritten. When the stream is null nothing is copied or uploaded.
            using (Stream stream = fileData.GetStream())
            {
                if (stream != null)
                {
                    var path = FileSystem.CacheDirectory;
                    string filepath = Path.Combine(path, Path.GetFileName(fileData.FileName));
                    using (var outputStream = new FileStream(filepath, FileMode.Create))
                    {
                        stream.CopyTo(outputStream);
                    }
                    // display the upload progress sign.
                    ValidateAndUploadAttachment(filepath, OnAttachmentUploaded);
                }
            }
        });
    }

    public override void OnPhotoAttachmentPermissionGranted(bool permissionGranted)
    {
        // Picking happens on the UI thread, and the upload work is then handed to a background
        // thread. A denied permission shows the photo access dialog instead.
        TaskRunner.Current.RunOnUiThread(async () =>
        {
            if (permissionGranted)
            {
                MediaFile pictureFile = await SelectPhotoAttachment();
                if (pictureFile != null)
                {
                    TaskRunner.Current.RunNotOnUiThread(() =>
                    {
                        // display the upload progress sign.
                        ValidateAndUploadAttachment(pictureFile.Path, OnPhotoAttachmentUploaded);
                    });
                }
            }
            else
            {
                dialogService.ShowDialog(DialogMessage.AttachmentUploadAccessPhotos);
            }
        });
    }

    /// <summary>
    /// Same flow as the gallery path, but with the camera picker and the camera-specific permission
    /// dialog.
    /// </summary>
    public override void OnCameraPhotoAttachmentFilePermissionGranted(bool permissionGranted)
    {
        TaskRunner.Current.RunOnUiThread(async () =>
        {
            if (permissionGranted)
            {
                MediaFile pictureFile = await SelectCameraPhotoAttachment();
                if (pictureFile != null)
                {
                    TaskRunner.Current.RunNotOnUiThread(() =>
                    {
                        // display the upload progress sign.
                        ValidateAndUploadAttachment(pictureFile.Path, OnPhotoAttachmentUploaded);
                    });
                }
            }
            else
            {
                dialogService.ShowDialog(DialogMessage.CameraAttachmentUploadAccessPhotos);
            }
        });
    }

    private void ValidateAndUploadAttachment (
        string fileToUpload, Action<TestAttachmentFileUploadEventArgs> onUploadCallBack)
    {
        // A deleted test is checked before anything else. The user is told, the close command runs
        // when one is set, and no size, network or name check follows.
        if (!viewModel.CheckTestExists())
        {
            dialogService.ShowDialog(DialogMessage.DeletedTestInUse);
            CloseCommand?.Execute(null);
            return;
        }

        if (!ValidateAttachmentSize(fileToUpload))
        {
            dialogService.ShowDialog(DialogMessage.AttachmentUploadFileSizeExceededError);
            return;
        }

        // When the device is offline the upload stops here, and this method shows no dialog of its
        // own.
        if (!ValidateOnlineStatus())
            return;
        
        // A name clash asks the user first, and only a Cancel response stops the upload.
        if (viewModel.CheckTestAttachmentExists(fileToUpload))
        {
            // Display confirmation popup anc check if user wants to replace the existing file
            // If user selects Yes, then only execute the file upload.
            IDialogInfo confirmationDialogInfo = dialogService.GetDialogInfo(DialogMessage.AttachmentUploadFileExists);
            confirmationDialogInfo.Message = string.Format(ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_EXISTS_MSG,
                Path.GetFileName(fileToUpload));
            IDialogInfo dialogResponse = dialogService.ShowDialogAndWait(confirmationDialogInfo);
            if (dialogResponse.Response == DialogResponse.Cancel)
                return;
        }

        // The progress display lasts only until UploadAttachment returns and the using block
        // disposes it.
        using (dialogService.DisplayProgress(ResourceTestFlowMobile.ATTACHMENT_UPLOAD_LOADER_MESSAGE))
        {
            viewModel.UploadAttachment(fileToUpload, onUploadCallBack);
        }
    }

    private void OnAttachmentUploaded(TestAttachmentFileUploadEventArgs testAttachmentFileUploadEventArgs)
    {
        VerifyAttachmentUploadException(testAttachmentFileUploadEventArgs);
        // The cached copy is found again from the uploaded file's name. It is deleted after
        // VerifyAttachmentUploadException has shown any error, so a failed upload also removes it.
        string filepath = Path.Combine(FileSystem.CacheDirectory, testAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
        DeleteFile(filepath);
    }

    private void OnPhotoAttachmentUploaded(TestAttachmentFileUploadEventArgs testAttachmentFileUploadEventArgs)
    {
        VerifyAttachmentUploadException(testAttachmentFileUploadEventArgs);
        var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Photo files are removed from the "temp" folder under MyDocuments, rebuilt from the
        // uploaded file name rather than from the picked path.
        string captureFile = Path.Combine(path, "temp", testAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
        DeleteFile(captureFile);
    }

    private void VerifyAttachmentUploadException(TestAttachmentFileUploadEventArgs testAttachmentFileUploadEventArgs)
    {
        if (testAttachmentFileUploadEventArgs.FileUploadEventArgs.Exception != null)
        {
            // The failure is classified by comparing the exception message with fixed codes. An
            // unknown message falls through to the general upload error.
            switch (testAttachmentFileUploadEventArgs.FileUploadEventArgs.Exception.Message)
            {
                case "FILESIZE_EXCEEDS":
                    dialogService.ShowDialog(DialogMessage.AttachmentUploadFileSizeExceededError);
                    break;
                case "INVALID_EXTENSION":
                    // Path.GetExtension keeps the leading dot, so "scan.bmp" puts ".bmp" into the
                    // formatted message.
                    string extension = Path.GetExtension(testAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
                    IDialogInfo invalidFileExtDialogInfo = dialogService.GetDialogInfo(DialogMessage.AttachmentUploadFileExtensionError);
                    invalidFileExtDialogInfo.Message = string.Format(ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_INVALID_EXTENSION_ERROR,
                        extension);
                    dialogService.ShowDialogAndWait(invalidFileExtDialogInfo);
                    break;
                default:
                    dialogService.ShowDialog(DialogMessage.AttachmentUploadGeneralError);
                    break;
            }
            return;
        }
        // Reached only when no exception was reported. For tests the list is refreshed without any
        // sync.
        viewModel.RefreshTestAttachment();
    }
}
