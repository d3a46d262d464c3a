/*
 * Holds the display state for one attachment row: its name, its formatted size, the underlying
 * attachment and the commands a view binds to. A container view model fills it in. Only FileName,
 * FileSize and DeleteAttachmentCommand notify through ChangeProperty; the other members are plain.
 */
using System.Windows.Input;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Attachments
{
    public class AttachmentFileViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Keys passed to ChangeProperty; each must equal the name of the property it notifies for,
        /// or bindings will not refresh.
        /// </summary>
        public static readonly string PropertyFileName = "FileName";
        public static readonly string PropertyFileSize = "FileSize";
        public static readonly string PropertyIsDeleteSupported = "IsDeleteSupported";

        public static readonly string PropertyDownloadAttachmentCommand = "DownloadAttachment";
        public static readonly string PropertyDeleteAttachmentCommand = "DeleteAttachmentCommand";

        private string fileName;
        private string fileSize;
        private ICommand deleteAttachmentCommand;

        #endregion

        #region Accessors
        
        public IAttachmentFile AttachmentFile { get; set; }

        /// <summary>
        /// Auto-property, so assigning it raises no change notification, unlike
        /// DeleteAttachmentCommand.
        /// </summary>
        public ICommand DownloadAttachment { get; set; }

        public ICommand DeleteAttachmentCommand
        {
            get
            {
                return deleteAttachmentCommand;
            }
            set
            {
                ChangeProperty(PropertyDeleteAttachmentCommand, value, ref deleteAttachmentCommand);
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                ChangeProperty(PropertyFileName, value, ref fileName);
            }
        }

        public string FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                ChangeProperty(PropertyFileSize, value, ref fileSize);
            }
        }

        /// <summary>
        /// Public field, not an event; the container sets it to a closure that removes this row
        /// from its collection.
        /// </summary>
        public System.Action OnAttachmentDelete;
        #endregion

        #region Constructors

        public AttachmentFileViewModel()
        {
        }
        #endregion
    }
}
