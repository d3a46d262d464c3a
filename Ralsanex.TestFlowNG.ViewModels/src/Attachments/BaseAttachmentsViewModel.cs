/*
 * Shared base for attachment lists. It owns an observable collection of AttachmentFileViewModel
 * rows, which subclasses rebuild from job or test attachments and then wire with commands. The
 * constructor hands itself to the close command, FillAttachmentList replaces all rows, and
 * OnAttachmentDeleted drops one row by identifier. Subclasses decide through UpdateAttachment how
 * a refresh is triggered.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.App;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Attachments
{
    public abstract class BaseAttachmentsViewModel : BaseViewModel
    {
        #region Properties

        public static readonly string PropertyCollection = "AttachmentCollection";

        #endregion

        #region Accessors

        protected readonly TestFlowDialogService dialogService;
        protected readonly JobsViewModel jobsViewModel;
        protected readonly IFileService fileService;

        private ICommand CloseCommand { get; set; }

        public ObservableCollection<AttachmentFileViewModel> AttachmentCollection { get; }

        #endregion

        protected BaseAttachmentsViewModel(TestFlowDialogService appDialogService, CloseAttachmentCommand closeAttachment, JobsViewModel jobViewModel, IFileService fileServices)
        {
            // The close command receives this instance before it is kept in CloseCommand.
            closeAttachment.Initialize(this);
            CloseCommand = closeAttachment;
            dialogService = appDialogService;
            fileService = fileServices;
            jobsViewModel = jobViewModel;
            AttachmentCollection = new ObservableCollection<AttachmentFileViewModel>();
        }

        /// <summary>
        /// Clears and refills AttachmentCollection newest first by TimeStamp; for example,
        /// attachments stamped 10:00 and 11:00 end up as 11:00 then 10:00. Rows get no commands
        /// here, so callers wire them afterward.
        /// </summary>
        protected void FillAttachmentList<T>(IEnumerable<T> attachmentList, TestItemViewModel testItemViewModel = null) where T : IAttachmentFile
        {
            attachmentList = attachmentList.OrderByDescending(attachment => attachment.TimeStamp);
            AttachmentCollection.Clear();
            foreach (var attachment in attachmentList)
            {
                var attachmentViewModel = new AttachmentFileViewModel
                {
                    FileName = attachment.FileName,
                    FileSize = ByteSizeConverter.SizeSuffix(attachment.FileSize),
                    AttachmentFile = attachment
                };
                AttachmentCollection.Add(attachmentViewModel);
            }
        }

        protected void OnAttachmentDeleted(AttachmentFileViewModel attachmentFileViewModel)
        {
            // Matches by ObjectUniqueIdentifier rather than by reference, so a row from an earlier
            // rebuild still finds its current counterpart; if nothing matches, the call does
            // nothing.
            var matchAttachment = AttachmentCollection.FirstOrDefault(x => x.AttachmentFile.ObjectUniqueIdentifier == attachmentFileViewModel.AttachmentFile.ObjectUniqueIdentifier);
            if (matchAttachment == null) return;
            AttachmentCollection.Remove(matchAttachment);
        }

        public abstract void UpdateAttachment();
    }
}
