/*
 * Wraps one ITest as a grid cell. Bindable flags cover comments, attachments, progress, attention
 * and long press, while the test name and category index come from the TestHeaderViewModel the
 * item was created with. Verdict changes go to a callback from the creator, both when the verdict
 * is re-read from the test and when a matching TestResultsChangedEventArgs arrives. Comment and
 * attachment flags do not follow the test by themselves: RefreshComment, RefreshAttachments or
 * RefreshTest must be called after the underlying test changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility;
using Ralsanex.TestFlow.Utility.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestItemViewModel : Ralsanex.Mvvm.BaseViewModel
    {
        /// <summary>
        /// The matching setters pass these names to ChangeProperty, and each value must equal its
        /// property's name for bindings to update.
        /// </summary>
        public static readonly string PropertyVerdict = "Verdict";
        public static readonly string PropertyHasComments = "HasComments";
        public static readonly string PropertyInProgress = "InProgress";
        public static readonly string PropertyAttentionRequest = "AttentionRequest";
        public static readonly string PropertyHasAttachment = "HasAttachments";
        public static readonly string PropertyIsTestLongPressed = "IsTestLongPressed";
        private bool _hasComments;
        private bool _inProgress;
        private bool _attentionRequest;
        private bool _hasAttachments;
        private bool _isTestLongPressed;
        /// <summary>
        /// The header this item belongs to; it supplies TestName and the category that
        /// IsGenericTestCategory checks.
        /// </summary>
        private readonly TestHeaderViewModel _testCategory;
        /// <summary>
        /// The Verdict setter invokes this each time ChangeProperty reports an actual change.
        /// </summary>
        private readonly System.Action _onVerdictChanged;
        private TestVerdict _verdict;

        /// <summary>
        /// RefreshTest replaces this. The Guid properties and refresh methods all read through it,
        /// so they follow the replacement.
        /// </summary>
        public ITest Test { get; private set; }

        /// <summary>
        /// Being internal limits creation to this assembly; the registry passes in its shared
        /// commands and its verdict callback.
        /// </summary>
        internal TestItemViewModel(ITest test, TestHeaderViewModel testCategory, int categoryIndex, Action onVerdictChanged, ICommand openTestExtension, ICommand editTestCommand, ICommand moreTestCommand, ICommand viewTestAttachmentCommand)
        {
            this.Test = test;
            this._testCategory = testCategory;
            // This is assigned before Verdict is set below, because the Verdict setter calls this
            // delegate, which would otherwise still be null.
            this._onVerdictChanged = onVerdictChanged;
            
            this.CategoryIndex = categoryIndex;
            // Going through the setter means the callback can already fire during construction,
            // whenever ChangeProperty treats the test's verdict as a change from the field's
            // default.
            this.Verdict = this.Test.Verdict;

            this.OpenTestExtensionCommand = openTestExtension;
            this.EditTestCommentCommand = editTestCommand;
            this.MoreTestCommand = moreTestCommand;
            this.ViewTestAttachmentCommand = viewTestAttachmentCommand;

            this.IsTestLongPressed = false;

            // Computes the initial HasComments and HasAttachments from the test instead of leaving
            // them at false.
            this.RefreshComment();
            this.RefreshAttachments();
        }

        public ICommand OpenTestExtensionCommand { get; private set; }

        public ICommand EditTestCommentCommand { get; private set; }

        public ICommand MoreTestCommand { get; private set; }

        public ICommand ViewTestAttachmentCommand { get; private set; }

        /// <summary>
        /// the test
        /// </summary>
        public string TestName
        {
            get
            {
                // The name comes from the category header, not from the test, so every item in one
                // category shows the same name.
                return this._testCategory.TestName;
            }
        }

        /// <summary>
        /// The header's position in the header list at creation time; RefreshTest does not
        /// recompute it.
        /// </summary>
        public int CategoryIndex { get; private set; }

        public bool IsTestLongPressed
        {
            get
            {
                return this._isTestLongPressed;
            }
            set
            {
                this.ChangeProperty(PropertyIsTestLongPressed, value, ref this._isTestLongPressed);
            }
        }

        /// <summary>
        /// tells if we have comments
        /// </summary>
        public bool HasComments
        {
            get
            {
                return this._hasComments;

            }
            private set
            {
                this.ChangeProperty(PropertyHasComments, value, ref this._hasComments);
            }
        }

        public bool HasAttachments
        {
            get
            {
                return this._hasAttachments;
            }
            private set
            {
                this.ChangeProperty(PropertyHasAttachment, value, ref this._hasAttachments);
            }
        }

        public bool InProgress
        {
            get
            {
                return this._inProgress;
            }
            set
            {
                this.ChangeProperty(PropertyInProgress, value, ref this._inProgress);
            }
        }

        public bool AttentionRequest
        {
            get
            {
                return this._attentionRequest;
            }
            set
            {
                this.ChangeProperty(PropertyAttentionRequest, value, ref this._attentionRequest);
            }
        }
        /// <summary>
        /// returns the test verdict
        /// </summary>
        public TestVerdict Verdict
        {
            get
            {
                return this._verdict;
            }
            set
            {
                // ChangeProperty's result gates the callback, so assigning an equal verdict does
                // not notify the owner.
                if (this.ChangeProperty(PropertyVerdict, value, ref this._verdict))
                {
                    this._onVerdictChanged();
                }

            }
        }
        /// <summary>
        /// returns the category guid
        /// </summary>
        public Guid TestCategoryGuid
        {
            get
            {
                return this.Test.TestCategory;
            }
        }
        /// <summary>
        /// returns the test identifier guid
        /// </summary>
        public Guid TestIdentifierGuid
        {
            get
            {
                return this.Test.TestIdentifier;
            }
        }
        /// <summary>
        /// returns the unique identifier
        /// </summary>
        public Guid TestObjectUniqueIdentifier
        {
            get
            {
                return this.Test.ObjectUniqueIdentifier;
            }
        }
        /// <summary>
        /// determines if the test comment has something setttled
        /// </summary>
        private bool HasTestComment(ITestUserComment comment)
        {
            if( comment == null )
            {
                return false;
            }
            // A comment counts when either the free text or the predefined text is non-empty; if
            // both are null or "", the result is false.
            return !string.IsNullOrEmpty(comment.Comment) || !string.IsNullOrEmpty(comment.PredefinedComment);
        }

        /// <summary>
        /// determine if the user got settle files
        /// </summary>
        private bool HasAttachement(IEnumerable<ITestAttachmentFile> attachmentFiles)
        {
            if( attachmentFiles == null)
            {
                return false;
            }
            // Both null and an empty sequence mean no attachments; Any stops at the first element.
            return attachmentFiles.Any();
        }

        /// <summary>
        /// refresh the comment content
        /// </summary>
        public void RefreshComment()
        {
            this.HasComments = this.HasTestComment(this.Test.Comment);
        }

        /// <summary>
        /// refresh the attachements content
        /// </summary>
        public void RefreshAttachments()
        {
            this.HasAttachments = this.HasAttachement(this.Test.AttachmentFiles);
        }

        /// <summary>
        /// returns the comment if any
        /// </summary>
        public ITestUserComment GetTestComment()
        {
            return Test.Comment;
        }

        /// <summary>
        /// update the verdict
        /// </summary>
        public void UpdateTestVerdict()
        {
            // Re-reads the verdict from the test model; the registry calls this on every dirty
            // item in UpdateTestsVerdict.
            this.Verdict = this.Test.Verdict;
        }

        /// <summary>
        /// updates the test verdict according to the args
        /// </summary>
        public void UpdateTestVerdict(TestResultsChangedEventArgs eventArgs)
        {
            if( eventArgs == null )
            {
                return;
            }
            // The event is matched against the object unique identifier, not TestIdentifierGuid.
            // Events for other tests are ignored, as is a null argument.
            if( eventArgs.TestIdentifier != this.TestObjectUniqueIdentifier )
            {
                return;
            }
            /// if one drive has been canceld, then this is because of the test interruption. 
            /// The result is however uncomplete and shouldn't shown up here. It should be displayed only
            /// when the acquisition process is finished
            if ( eventArgs.TestStatus != TestFlowMobile.SDK.CompletionStatus.Aborted )
            {
                this.Verdict = eventArgs.TestVerdict;
            }
            
        }
        
        /// <summary>
        /// checks if the test category is a generic test item and can't be removed
        /// </summary>
        public bool IsGenericTestCategory()
        {
            // The answer comes from the header's category rather than from TestCategoryGuid.
            return TestCategories.IsGeneric( this._testCategory.TestCategory );
        }


        /// <summary>
        /// refreses the test content
        /// </summary>
        public void RefreshTest(ITest test)
        {
            // Only Test and the derived verdict, comment and attachment state change here; the
            // header and CategoryIndex from construction stay as they were.
            this.Test = test;
            // This runs after Test is replaced, so the callback fires when the new test's verdict
            // differs from the previous one.
            this.Verdict = test.Verdict;
            this.RefreshComment();
            this.RefreshAttachments();
        }

        /// <summary>
        /// returns a boolean indicating if the test is supported
        /// </summary>
        public bool IsSupported(IJob job, TestExtensionContainer container)
        {
            // Looks up the job category whose ObjectUniqueIdentifier equals this test's category
            // guid. If the job lacks that category, the test is unsupported and the container is
            // never asked.
            var testCategory = job.TestCategories.FirstOrDefault(item => item.ObjectUniqueIdentifier.Equals(this.TestCategoryGuid));
            if( testCategory == null )
            {
                return false;
            }
            return container.IsTestExtensionSupported(testCategory);
        }
    }
}
