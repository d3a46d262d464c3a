/*
 * Lets the user attach a picked document, a gallery photo or a camera photo to a job, and uploads
 * it through the job attachments view model. Every source ends in ValidateAndUploadAttachment on a
 * background thread, which checks size, connectivity and name clashes before uploading under a
 * progress indicator. The upload callback shows a dialog for a failure, or starts a job sync and
 * refreshes the list on success. After that it deletes the local temporary file either way. The
 * view model comes from BindingContext, so it must be a JobAttachmentsViewModel before any upload
 * starts.
 */
using System;
using System.IO;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Permissions;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile.App.Views.Attachments;

public class JobAttachmentsPage: BaseAttachmentsPage
{
    /// <summary>
    /// Kept here as well as passed to the base constructor, so the private upload methods can show
    /// dialogs themselves.
    /// </summary>
    private readonly TestFlowDialogService dialogService;
    private JobAttachmentsViewModel viewModel;

    public JobAttachmentsPage(PermissionFileAccessObserver permissionFileAccessObserver, 
        PermissionPhotosObserver permissionPhotosObserver,
        PermissionCameraObserver permissionCameraObserver,
        TestFlowDialogService dialogService, CloseJobAttachmentsCommand closeCommand)
        : base(permissionFileAccessObserver, permissionPhotosObserver,
            permissionCameraObserver,
            dialogService, closeCommand, ResourceTestFlowMobile.JOBATTACHMENT)
    {
        this.dialogService = dialogService;
    }
    
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The as-cast leaves viewModel null when the new context is of another type. The upload
        // methods use it without a null check.
        viewModel = BindingContext as JobAttachmentsViewModel;
    }
    
    public override void OnPhotoAttachmentPermissionGranted(bool permissionGranted)
    {
        // The picker is awaited on the UI thread, and only validation and upload move to a
        // background thread. A null picker result ends the flow without any dialog.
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
    /// Same flow as the gallery path, but the photo comes from the camera, and a denied permission
    /// shows the camera-specific dialog.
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

    public override void SaveInCacheAndUpload(FileData fileData)
    {
        TaskRunner.Current.RunNotOnUiThread(() =>
        {
            // The picked file is copied into the app cache under its bare name, so a FileName of
            // "x/report.pdf" becomes CacheDirectory/report.pdf. FileMode.Create overwrites an
            // earlier copy of that name, and a null stream skips the upload without any message.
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

    /// <summary>
    /// Checks run in a fixed order: size limit, then online status, then a confirmation when an
    /// attachment of the same name exists. The first failing check returns without uploading.
    /// </summary>
    private void ValidateAndUploadAttachment (
        string fileToUpload, Action<JobAttachmentFileUploadEventArgs> onUploadCallBack)
    {
        if (!ValidateAttachmentSize(fileToUpload))
        {
            dialogService.ShowDialog(DialogMessage.AttachmentUploadFileSizeExceededError);
            return;
        }

        if (!ValidateOnlineStatus())
            return;

        if (viewModel.CheckJobAttachmentExists(fileToUpload))
        {
            // Display confirmation popup anc check if user wants to replace the existing file
            // If user selects Yes, then only execute the file upload.
            IDialogInfo confirmationDialogInfo = dialogService.GetDialogInfo(DialogMessage.AttachmentUploadFileExists);
            confirmationDialogInfo.Message = string.Format(ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_EXISTS_MSG,
                Path.GetFileName(fileToUpload));
            // Any response other than Cancel lets the upload go ahead.
            IDialogInfo dialogResponse = dialogService.ShowDialogAndWait(confirmationDialogInfo);
            if (dialogResponse.Response == DialogResponse.Cancel)
                return;
        }

        // The progress indicator is disposed when the using block ends, right after
        // UploadAttachment returns.
        using (dialogService.DisplayProgress(ResourceTestFlowMobile.ATTACHMENT_UPLOAD_LOADER_MESSAGE))
        {
            viewModel.UploadAttachment(fileToUpload, onUploadCallBack);
        }
    }

    private void OnAttachmentUploaded(JobAttachmentFileUploadEventArgs jobAttachmentFileUploadEventArgs)
    {
        VerifyAttachmentUploadException(jobAttachmentFileUploadEventArgs);
        // The cache path is rebuilt from the uploaded file's name, so the copy made in
        // SaveInCacheAndUpload is found only when the two names match. Deletion runs after the
        // result handling, whether or not the upload failed.
        string filepath = Path.Combine(FileSystem.CacheDirectory, jobAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
        DeleteFile(filepath);
    }

    private void OnPhotoAttachmentUploaded(JobAttachmentFileUploadEventArgs jobAttachmentFileUploadEventArgs)
    {
        VerifyAttachmentUploadException(jobAttachmentFileUploadEventArgs);
        var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Gallery and camera files are deleted from a "temp" folder under MyDocuments, not from
        // pictureFile.Path, so the file is removed only when the photo was stored there.
        string captureFile = Path.Combine(path, "temp", jobAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
        DeleteFile(captureFile);
    }

    private void VerifyAttachmentUploadException(JobAttachmentFileUploadEventArgs jobAttachmentFileUploadEventArgs)
    {
        if (jobAttachmentFileUploadEventArgs.FileUploadEventArgs.Exception != null)
        {
            // The kind of failure is read from the exception's message text. The two known codes
            // get their own dialogs and any other text gets the general error. For
            // INVALID_EXTENSION the message shows the extension, for example ".exe" from
            // "setup.exe".
            switch (jobAttachmentFileUploadEventArgs.FileUploadEventArgs.Exception.Message)
            {
                case "FILESIZE_EXCEEDS":
                    dialogService.ShowDialog(DialogMessage.AttachmentUploadFileSizeExceededError);
                    break;
                case "INVALID_EXTENSION":
                    string extension = Path.GetExtension(jobAttachmentFileUploadEventArgs.FileUploadEventArgs.File.FileName);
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
        
        // The sync starts before the list refresh, and only when the upload reported no exception.
        viewModel.StartJobSync();
        viewModel.RefreshJobAttachment();
    }
}
