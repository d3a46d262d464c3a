/*
 * Maps each DialogMessage value to the text and buttons of one dialog, and leaves toast and
 * progress display to platform-specific subclasses. When the base DialogService asks for dialog
 * details, GetDialogInfo builds a nested DialogInfo. Its constructor picks a title, message and
 * button labels from ResourceTestFlowMobile for the given value. Menu-style dialogs are built from
 * a Cancel label plus an array of choice strings, some of them taken from the public static label
 * fields. Every enum value the constructor does not handle throws, so a new DialogMessage needs a
 * matching case here before it can be shown.
 */
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;

namespace Ralsanex.TestFlowNG.ViewModels.Dialog
{
    /// <summary>
    /// Abstract because the platform layer has to supply ShowToast and both DisplayProgress
    /// overloads. Only dialog content is decided here, and it is the same on every platform.
    /// </summary>
    public abstract class TestFlowDialogService : DialogService<DialogMessage>
    {
        #region Members

        /// <summary>
        /// Choice labels for the job operations menu, each read once from the resource class when
        /// this type is initialized. They are public so code outside can match a selected choice
        /// string against them. Changing one here changes both the menu text and that comparison
        /// value.
        /// </summary>
        public static readonly string JobOperationComment = ResourceTestFlowMobile.COMMENT_JOB;
        public static readonly string JobOperationDuplicate = ResourceTestFlowMobile.DUPLICATE_JOB;
        public static readonly string JobOperationEdit = ResourceTestFlowMobile.EDIT_JOB;
        public static readonly string JobOperationDelete = ResourceTestFlowMobile.DELETE_JOB;
        public static readonly string JobOperationAttachment = ResourceTestFlowMobile.ATTACHMENT_JOB;

        /// <summary>
        /// Choice labels for the test operations menu built by the DisplayTestOperations case. They
        /// follow the same read-once rule as the job labels above.
        /// </summary>
        public static readonly string TestOperationAttachment = ResourceTestFlowMobile.GENERAL_ATTACHMENT;
        public static readonly string TestOperationComment = ResourceTestFlowMobile.GENERAL_COMMENT;
        public static readonly string TestOperationOpenMap = ResourceTestFlowMobile.COMMAND_OPEN_MAP;
        /// <summary>
        /// Labels shared by the edit-job menu. The TestPageMenu case does not use these fields. It
        /// reads the same resource properties again each time it is constructed, so the two menus
        /// only match as long as the resource values do not change after this type is initialized.
        /// </summary>
        public static readonly string MenuGenerateReport = ResourceTestFlowMobile.GenerateReport;
        public static readonly string MenuCompleteJob = ResourceTestFlowMobile.CompleteJob;

        #endregion Members

        #region IDialogService Methods

        #region GetDialogInfo

        /// <summary>
        /// Builds a new DialogInfo on every call and keeps no cache. Any value the switch does not
        /// handle raises ArgumentOutOfRangeException from here rather than returning a default
        /// dialog.
        /// </summary>
        public override IDialogInfo GetDialogInfo(DialogMessage message)
        {
            return new DialogInfo(message);
        }

        #endregion GetDialogInfo

        #region ShowToast

        //toast
        public abstract void ShowToast(string message);

        #endregion ShowToast

        #region DisplayProgress

        //progress
        public abstract IProgressHandle DisplayProgress(string message);
        /// <summary>
        /// The overload without the flag and this one with it are both left to subclasses. Nothing
        /// here decides how the flag changes the progress display.
        /// </summary>
        public abstract IProgressHandle DisplayProgress(string message, bool wait);

        #endregion DisplayProgress

        #endregion IDialogService Methods

        #region DialogInfo

        /// <summary>
        /// Holds the content for one dialog. Title, Message, Ok, Cancel, Destroy and OtherChoices
        /// are members inherited from DialogInfoBase, and the constructor sets only the ones each
        /// case needs. Members a case does not touch keep whatever value the base gives them.
        /// </summary>
        protected class DialogInfo : DialogInfoBase
        {
            #region Members

            /// <summary>
            /// Stays false unless the constructor sets it, and only the DownloadResultFile case
            /// does so. It is a public field rather than a property, so anything holding the
            /// instance can change it after construction.
            /// </summary>
            public bool IsModalDialog;

            #endregion Members

            /// <summary>
            /// The whole setup happens in this constructor through one switch over the message.
            /// Each case assigns text and then calls one button helper, so the dialog is complete
            /// when construction returns.
            /// </summary>
            public DialogInfo(DialogMessage dialog)
            {
                // Most cases follow one of three patterns: a single OK for notices and errors, OK
                // plus Cancel for confirmations, or Cancel plus OtherChoices for a list of
                // actions. New cases should pick one of these patterns so the showing code
                // receives a familiar shape.
                switch (dialog)
                {
                    case DialogMessage.ConfirmSignout:
                        Title = ResourceTestFlowMobile.GENERAL_LOGIN_WARNING_HEADER;
                        Message = ResourceTestFlowMobile.GENERAL_LOGIN_WARNING_MSG;
                        // Sets the sign-out label as the confirm button and uses the default
                        // cancel label. For example, SetOkCancel(SIDEMENU_SIGNOUT) runs
                        // SetOk(SIDEMENU_SIGNOUT) and then SetCancel(GENERAL_CANCEL).
                        SetOkCancel(ResourceTestFlowMobile.SIDEMENU_SIGNOUT);
                        break;

                    case DialogMessage.AcquisitionInProgress:
                        Title = ResourceTestFlowMobile.TEST_ACQUISITION_INPROGRESS_TITLE;
                        Message = ResourceTestFlowMobile.TEST_ACQUISITION_INPROGRESS_MESSAGE;
                        SetOk();
                        break;

                    case DialogMessage.UserAttentionRequest:
                        Title = ResourceTestFlowMobile.USER_ATTENTION_INPROGRESS_TITLE;
                        Message = ResourceTestFlowMobile.ERROR_ATTENTION_INPROCESS;
                        SetOk();
                        break;

                    case DialogMessage.DownloadResultFile:
                        Title = ResourceTestFlowMobile.DOWNLOAD_MEASUREMENT_FILE_TITLE;
                        Message = ResourceTestFlowMobile.DOWNLOAD_MEASUREMENT_FILE_MSG;
                        // Both labels are custom: a download label to accept and a "no" label in
                        // place of the usual cancel text.
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_DOWNLOAD, ResourceTestFlowMobile.GENERAL_NO);
                        // This is the only case that marks the dialog modal. All other messages
                        // leave IsModalDialog false.
                        IsModalDialog = true;
                        break;

                    case DialogMessage.CannotSelfAssingOffline:
                        Title = ResourceTestFlowMobile.ERROR_HEADER_SELFASSIGN;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_SELF_ASSIGN_OFFLINE;
                        SetOk();
                        break;

                    case DialogMessage.CannotSelfAssingOperatorAlreadySelected:
                        Title = ResourceTestFlowMobile.ERROR_HEADER_SELFASSIGN;
                        Message = ResourceTestFlowMobile.GENERAL_INFO_MSG_SELF_ASSIGN;
                        SetOk();
                        break;

                    case DialogMessage.SelfAssignQuestion:
                        Title = ResourceTestFlowMobile.ERROR_HEADER_EXECUTION;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_SELF_ASSIGN;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_ASSIGN);
                        break;

                    case DialogMessage.LoginFailed:
                        // The failure text goes in Title, and Message is set to an empty string
                        // instead of being left untouched.
                        Title = ResourceTestFlowMobile.GENERAL_LOGIN_FAILED_MSG;
                        Message = string.Empty;
                        SetOk();
                        break;

                    case DialogMessage.LoginWarning:
                        Title = ResourceTestFlowMobile.GENERAL_LOGIN_WARNING_HEADER;
                        Message = ResourceTestFlowMobile.JOBS_FROM_PREVIOUS_USER_WILL_BE_DELETED_TO_SAVE_SPACE_MSG;
                        SetOk();
                        break;

                    case DialogMessage.JobNameRequired:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_JOB_CANNOT_BE_EMPTY;
                        SetOk();
                        break;

                    case DialogMessage.DuplicateError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_DUPLICATE;
                        SetOk();
                        break;

                    // Title and Message are both set from the same GENERAL_ERROR resource, so the
                    // body repeats the heading.
                    case DialogMessage.SelfAssignFailed:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR;
                        SetOk();
                        break;

                    // An action list rather than a question: it has a Cancel label but no Ok label
                    // and no Message.
                    case DialogMessage.DisplayJobOperations:
                        Title = ResourceTestFlowMobile.MORE;
                        SetCancel();
                        // The delete choice goes in Destroy, kept apart from OtherChoices so the
                        // showing code can treat it separately from the other actions.
                        Destroy = JobOperationDelete;
                        // The array order sets the order of the choices passed on: comment,
                        // duplicate, edit.
                        OtherChoices = new[] { JobOperationComment, JobOperationDuplicate, JobOperationEdit };
                        break;

                    case DialogMessage.DeleteJob:
                        Title = ResourceTestFlowMobile.GENERAL_JOB_DELETE;
                        Message = ResourceTestFlowMobile.GENERAL_INFO_MSG_DELETE;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_DELETE);
                        break;

                    case DialogMessage.CannotDeleteJobFromOtherUser:
                        Title = ResourceTestFlowMobile.SIDEMENU_TESTFLOW;
                        Message = ResourceTestFlowMobile.GENERAL_JOB_CANNOT_DELETE_MSG;
                        SetOk();
                        break;

                    case DialogMessage.CannotDeleteJobInUse:
                        Title = ResourceTestFlowMobile.SIDEMENU_TESTFLOW;
                        Message = ResourceTestFlowMobile.GENERAL_JOB_ALREADY_INUSE_MSG;
                        SetOk();
                        break;

                    case DialogMessage.CannotDeleteJobInUseTryAgain:
                        Title = ResourceTestFlowMobile.SIDEMENU_TESTFLOW;
                        Message = ResourceTestFlowMobile.GENERAL_JOB_ALREADY_INUSE_TRY_AGAIN_MSG;
                        SetOk();
                        break;

                    case DialogMessage.CannotDeleteJobOperationFailed:
                        Title = ResourceTestFlowMobile.SIDEMENU_TESTFLOW;
                        Message = ResourceTestFlowMobile.GENERAL_JOB_DELETE_FAILED_MSG;
                        SetOk();
                        break;

                    case DialogMessage.DeletedJobInUse:
                        Title = ResourceTestFlowMobile.JOB_CATEGORY_CHANGE_TITLE;
                        Message = ResourceTestFlowMobile.GENERAL_MESSAGE_DELETE_JOB;
                        SetOk();
                        break;

                    case DialogMessage.UnsupportedTest:
                        Title = ResourceTestFlowMobile.UNSUPPORTED_TEST_TITLE;
                        Message = ResourceTestFlowMobile.UNSUPPORTED_TEST_ERROR_MSG;
                        SetOk();
                        break;

                    case DialogMessage.ExtensionInError:
                        Title = ResourceTestFlowMobile.EXTENSION_IN_ERROR_TITLE;
                        Message = ResourceTestFlowMobile.EXTENSION_IN_ERROR_MSG;
                        SetOk();
                        break;

                    case DialogMessage.TestDownloadNotFoundError:
                        Title = ResourceTestFlowMobile.GENERAL_TEST_DOWNLOAD_ERROR;
                        Message = ResourceTestFlowMobile.MSG_DOWNLOAD_FILE_NOTFOUND_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.TestDownloadGeneralError:
                        Title = ResourceTestFlowMobile.GENERAL_TEST_DOWNLOAD_ERROR;
                        Message = ResourceTestFlowMobile.MSG_DOWNLOAD_FILE_GENERAL_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.TestFlowAccessExternalStorage:
                        Title = ResourceTestFlowMobile.TESTFLOW_PERMISSION_TITLE;
                        Message = ResourceTestFlowMobile.TESTFLOW_PERMISSION_STORAGE;
                        // Sets a retry label as the accept button and a quit-application label as
                        // the cancel button. The two choices map to the Ok and Cancel slots.
                        SetOkCancel(ResourceTestFlowMobile.RETRY, ResourceTestFlowMobile.QUIT_APPLICATION);
                        break;

                    case DialogMessage.ExtensionAccessCamera:
                        Title = ResourceTestFlowMobile.TESTFLOW_PERMISSION_TITLE;
                        Message = ResourceTestFlowMobile.EXTENSION_PERMISSION_CAMERA;
                        SetOk();
                        break;

                    case DialogMessage.ExtensionAccessLocation:
                        Title = ResourceTestFlowMobile.TESTFLOW_PERMISSION_TITLE;
                        Message = ResourceTestFlowMobile.EXTENSION_PERMISSION_LOCATION;
                        SetOk();
                        break;

                    case DialogMessage.UpdateTestList:
                        Title = ResourceTestFlowMobile.GENERAL_UPDATE_JOB_ENTITY_TITLE;
                        Message = ResourceTestFlowMobile.GENERAL_UPDATE_JOB_ENTITY_MSG;
                        // Passes the same labels that SetOk() and SetCancel() would use by
                        // default, so the result matches the one-argument defaults.
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_OK, ResourceTestFlowMobile.GENERAL_CANCEL);
                        break;

                    case DialogMessage.MaxCommentLength:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.MSG_MAX_COMMENT_LENGTH;
                        SetOk();
                        break;

                    // Only a title and a custom remove button are set. Message is left as the base
                    // default, so any detail text has to come from elsewhere.
                    case DialogMessage.DeleteIdentifier:
                        Title = ResourceTestFlowMobile.GENERAL_MESSAGE_HEADER_DELETE_IDENTIFIER;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_DELETE);
                        break;

                    // Reuses the delete-identifier title with a single OK button and no message.
                    case DialogMessage.CannotDeleteTestDowloadInProgress:
                        Title = ResourceTestFlowMobile.GENERAL_MESSAGE_HEADER_DELETE_IDENTIFIER;
                        SetOk();
                        break;

                    case DialogMessage.ReportFailed:
                        Title = ResourceTestFlowMobile.PDFReport;
                        Message = ResourceTestFlowMobile.PDFErrorMessage;
                        SetOk();
                        break;

                    // No Title is set here, only four choices and a Cancel label. Unlike the other
                    // menus, the labels are read straight from the resource class rather than from
                    // the static fields.
                    case DialogMessage.TestPageMenu:
                        OtherChoices = new[] { ResourceTestFlowMobile.GenerateReport, ResourceTestFlowMobile.CompleteJob, ResourceTestFlowMobile.COMMENT_JOB, ResourceTestFlowMobile.ATTACHMENT_JOB };
                        SetCancel();
                        break;

                    case DialogMessage.MaxTestIdentifierCount:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.MSG_MAX_TEST_IDENTIFIER_COUNT;
                        SetOk();
                        break;

                    case DialogMessage.MinTestIdentifierCount:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.MSG_MIN_TEST_IDENTIFIER_COUNT;
                        SetOk();
                        break;

                    case DialogMessage.TestIdentifierAlreadyPresent:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.TEST_IDENTIFIER_ALREADY_PRESENT;
                        SetOk();
                        break;

                    case DialogMessage.TestIdentifierTypeRequired:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.CUSTOM_TEST_IDENTIFIER_REQUIRED;
                        SetOk();
                        break;

                    case DialogMessage.ConfirmTestIdentifierDelete:
                        Title = ResourceTestFlowMobile.GENERAL_LOGIN_WARNING_HEADER;
                        Message = ResourceTestFlowMobile.GENERAL_DELETE_TEST_IDENTIFIER_MSG;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_REMOVE);
                        break;

                    case DialogMessage.TestAllFieldsBlank:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.TEST_ALL_FIELDS_BLANK;
                        SetOk();
                        break;

                    case DialogMessage.TestFromAndToLength:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.TEST_FROM_AND_TO_LENGTH_MISMATCH;
                        SetOk();
                        break;

                    case DialogMessage.TestFromAndToFormat:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.TEST_FROM_AND_TO_FORMAT_MISMATCH;
                        SetOk();
                        break;

                    case DialogMessage.TestNumberLengthError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.TEST_NUMBER_LENGTH_ERROR;
                        SetOk();
                        break;

                    // Only a generic error title and OK are set. The message text for this limit
                    // is not filled in here.
                    case DialogMessage.TestExceedingMaxIdentifierLimit:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.OfflineReportError:
                        Title = ResourceTestFlowMobile.PDFReport;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_REPORT_OFFLINE;
                        SetOk();
                        break;

                    case DialogMessage.OfflineTemplateError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_TEMPLATE_OFFLINE;
                        SetOk();
                        break;

                    case DialogMessage.UnsupportedReportError:
                        Title = ResourceTestFlowMobile.UNSUPPORTED_TEST_TITLE;
                        Message = ResourceTestFlowMobile.UNSUPPORTED_TEST_REPORT_ERROR_MSG;
                        SetOk();
                        break;

                    case DialogMessage.NoResultAvailable:
                        Title = ResourceTestFlowMobile.PDFReport;
                        Message = ResourceTestFlowMobile.NO_RESULTS_AVAILABLE;
                        SetOk();
                        break;

                    case DialogMessage.TestSynchronizationInProgress:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ADD_TEST_SYNCHRONIZATION_INPROGRESS;
                        SetOk();
                        break;

                    // Another action list with no title: Cancel plus three test operation choices.
                    case DialogMessage.DisplayTestOperations:
                        SetCancel();
                        // The order here is comment, attachment, then open map. It differs from
                        // the job menu, which lists comment first and has no map entry.
                        OtherChoices = new[] {TestOperationComment, TestOperationAttachment, TestOperationOpenMap };
                        break;

                    case DialogMessage.CannotDownloadAttachmentOffline:
                        Title = ResourceTestFlowMobile.ERROR_HEADER_DOWNLOAD_ATTACHMENT;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_ATTACHMENT_OFFLINE;
                        SetOk();
                        break;

                    case DialogMessage.DownloadAttachmentError:
                        Title = ResourceTestFlowMobile.DOWNLOAD_HEADER;
                        Message = ResourceTestFlowMobile.DOWNLOAD_GENERAL_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentGeneralError:
                        Title = ResourceTestFlowMobile.DOWNLOAD_HEADER;
                        Message = ResourceTestFlowMobile.ATTACHMENT_GENERAL_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadServerConnectionError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_SERVER_CONNECTION_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadChooseFileError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_CHOOSE_FILE_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadFileExists:
                        Title = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_EXISTS_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_EXISTS_MSG;
                        SetOkCancel(ResourceTestFlowMobile.OVERWRITE, ResourceTestFlowMobile.GENERAL_CANCEL);
                        break;

                    case DialogMessage.AttachmentUploadAccessExternalStorage:
                        Title = ResourceTestFlowMobile.ADD_FILE_ATTACHMENT_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_PERMISSION_STORAGE;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadAccessPhotos:
                        Title = ResourceTestFlowMobile.TESTFLOW_PHOTOS_PERMISSION_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_PERMISSION_PHOTOS;
                        SetOk();
                        break;

                    case DialogMessage.CameraAttachmentUploadAccessPhotos:
                        Title = ResourceTestFlowMobile.ADD_CAMERA_ATTACHMENT_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_PERMISSION_CAMERA;
                        SetOk();
                        break;

                    case DialogMessage.CameraAttachmentUploadAccessExternalStorage:
                        Title = ResourceTestFlowMobile.ADD_CAMERA_ATTACHMENT_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_PERMISSION_STORAGE;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadFileSizeExceededError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILESIZE_EXCEEDED_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadFileExtensionError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_FILE_INVALID_EXTENSION_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentUploadGeneralError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_UPLOAD_GENERAL_ERROR;
                        SetOk();
                        break;

                    case DialogMessage.ConfirmTestAttachmentDelete:
                        Title = ResourceTestFlowMobile.GENERAL_MESSAGE_HEADER_DELETE_TEST_ATTACHMENT;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_REMOVE);
                        break;

                    case DialogMessage.AttachmentAlreadyDeleted:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_ALREADY_DELETE;
                        SetOk();
                        break;

                    // Only the report title and OK are set. Message stays as the base default.
                    case DialogMessage.LargeReportError:
                        Title = ResourceTestFlowMobile.PDFReport;
                        SetOk();
                        break;

                    case DialogMessage.CompleteJob:
                        Title =ResourceTestFlowMobile.CompleteJob;
                        Message = ResourceTestFlowMobile.GENERAL_COMPLETE_JOB_MSG;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_COMPLETE);
                        break;

                    case DialogMessage.EnableLocationService:
                        Title = ResourceTestFlowMobile.LOCATION_SERVICE_TITLE;
                        Message = ResourceTestFlowMobile.LOCATION_SERVICE_MESSAGE;
                        SetOk();
                        break;

                    // Unlike DisplayJobOperations, the delete label goes into OtherChoices here,
                    // not into Destroy, so it is listed with the other actions.
                    case DialogMessage.EditJobPageMenu:
                        SetCancel();
                        // Mixes the report and complete-job menu labels with the job duplicate and
                        // delete labels, four choices in this order.
                        OtherChoices = new[] { MenuGenerateReport, MenuCompleteJob, JobOperationDuplicate, JobOperationDelete };
                        break;

                    case DialogMessage.ConfirmJobAttachmentDelete:
                        Title = ResourceTestFlowMobile.GENERAL_MESSAGE_HEADER_DELETE_JOB_ATTACHMENT;
                        SetOkCancel(ResourceTestFlowMobile.GENERAL_REMOVE);
                        break;

                    case DialogMessage.CannotDeleteAttachment:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.ATTACHMENT_CANNOT_DELETE;
                        SetOk();
                        break;

                    case DialogMessage.SynchronizationInProgress:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.SYNCHRONIZATION_INPROGRESS;
                        SetOk();
                        break;

                    case DialogMessage.CannotCompleteJob:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_ERROR_MSG_COMPLETE_JOB_NOT_ASSIGN;
                        SetOk();
                        break;

                    case DialogMessage.CannotDownloadResultFileOffline:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.MsgFileDownloadError;
                        SetOk();
                        break;

                    case DialogMessage.LocationErrorInternetConnectivity:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.FAILED_MAP_INTERNET_ERROR_MESSAGE;
                        SetOk();
                        break;

                    case DialogMessage.LocationErrorNoDataAvailable:
                        Title = ResourceTestFlowMobile.COMMAND_OPEN_MAP;
                        Message = ResourceTestFlowMobile.LOCATION_NOT_AVAILABLE;
                        SetOk();
                        break;

                    case DialogMessage.LocationErrorRetrieve:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.FAILED_RETRIEVE_LOCATION_ERROR_MESSAGE;
                        SetOk();
                        break;

                    case DialogMessage.MapApplicationNotAvailable:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.MAP_APPLICATION_NOT_AVAILABLE;
                        SetOk();
                        break;

                    case DialogMessage.NetworkNotAvailable:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_SERVER_NOT_AVAILABLE;
                        SetOk();
                        break;

                    // Only the notification title and OK are set. The notification text itself is
                    // not assigned in this constructor.
                    case DialogMessage.NotificationFromServer:
                        Title = ResourceTestFlowMobile.GENERAL_NOTIFICATION;
                        SetOk();
                        break;
                    case DialogMessage.JobAlreadyAssignedToUser:
                        Title = ResourceTestFlowMobile.ERROR_HEADER_SELFASSIGN;
                        Message = ResourceTestFlowMobile.GENERAL_MSG_JOB_ALREADY_ASSIGN_TO_OTHER_USER;
                        SetOk();
                        break;

                    case DialogMessage.TemplateDeletedFromServer:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.GENERAL_MSG_TEMPLATE_DELETED_FROM_SERVER;
                        SetOk();
                        break;

                    case DialogMessage.PasswordRecoveryNetworkError:
                        Title = ResourceTestFlowMobile.GENERAL_ERROR;
                        Message = ResourceTestFlowMobile.FORGOT_PASSWORD_SERVICE_NOT_AVAILABLE;
                        SetOk();
                        break;

                    case DialogMessage.DeletedTestInUse:
                        Title = ResourceTestFlowMobile.JOB_CATEGORY_CHANGE_TITLE;
                        Message = ResourceTestFlowMobile.GENERAL_MESSAGE_DELETE_TEST;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentPhotoPluginException:
                        Title = ResourceTestFlowMobile.ADD_PHOTO_ATTACHMENT_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_PLUGIN_EXCEPTION_MESSAGE;
                        SetOk();
                        break;

                    case DialogMessage.AttachmentCameraPluginException:
                        Title = ResourceTestFlowMobile.ADD_CAMERA_ATTACHMENT_TITLE;
                        Message = ResourceTestFlowMobile.ATTACHMENT_PLUGIN_EXCEPTION_MESSAGE;
                        SetOk();
                        break;
                    // Any DialogMessage value without a case ends here, including an integer cast
                    // to the enum. The exception carries the parameter name and the offending
                    // value, and the dialog is never built.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(dialog), dialog, null);
                }
            }

            /// <summary>
            /// Custom confirm label with the default cancel label. Used by delete, remove, assign,
            /// sign-out and complete confirmations.
            /// </summary>
            private void SetOkCancel(string ok)
            {
                SetOk(ok);
                SetCancel();
            }

            /// <summary>
            /// Both labels are supplied by the caller. Neither falls back to a resource default.
            /// </summary>
            private void SetOkCancel(string ok, string cancel)
            {
                SetOk(ok);
                SetCancel(cancel);
            }

            /// <summary>
            /// Single-button helper. It uses the general OK resource text and leaves Cancel
            /// untouched.
            /// </summary>
            private void SetOk()
            {
                SetOk(ResourceTestFlowMobile.GENERAL_OK);
            }

            /// <summary>
            /// Fills Cancel with the general cancel resource text. The menu cases call it before or
            /// after setting OtherChoices, and since the two assignments are independent, the order
            /// makes no difference.
            /// </summary>
            private void SetCancel()
            {
                SetCancel(ResourceTestFlowMobile.GENERAL_CANCEL);
            }

            /// <summary>
            /// This and the matching SetCancel(string) are the only places that write Ok and
            /// Cancel. All the shorter helpers pass through these two.
            /// </summary>
            private void SetOk(string ok)
            {
                Ok = ok;
            }

            private void SetCancel(string cancel)
            {
                Cancel = cancel;
            }
        }

        #endregion DialogInfo
    }
}
