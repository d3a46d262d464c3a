/*
 * Describes one message shown to the user: its title and text, the answers it offers, which answer
 * counts as dismissal, its severity and its progress state. Static factories build preset shapes:
 * OK-only, yes/no, yes/no/cancel, OK/cancel and progress. Each public overload delegates to a
 * private one with UserMessageType.None. CreateMessage maps a UserMessageType to its resource text
 * and shape. When the user responds, Complete records the answer and then sets Completed, which
 * goes through ChangeProperty so that watchers can react.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;
using Ralsanex.Olx.Core.Properties;

namespace Ralsanex.Olx.Core.Models
{
    public class UserMessageDetail : NotifierObject
    {
        private bool completed;
        private int progress;
        private string message;

        /// <summary>
        /// IsProgress marks a progress display; GetDefinedProgressDetail also sets
        /// IsProgressDefined on top of it.
        /// </summary>
        public bool IsProgress { get; set; }

        public bool IsProgressDefined { get; set; }

        public bool CanCancel { get; set; }

        public string Title { get; set; }

        public string[] UserChoices { get; set; }

        public MessageType PossibleAnswers { get; set; }

        /// <summary>
        /// The factories set this to Ok for OK-only details, No for yes/no, and Cancel for
        /// yes/no/cancel, OK/cancel and cancellable progress.
        /// </summary>
        public MessageType DismissAnswer { get; set; }

        public MessageSeverity Severity { get; set; }

        public MessageType Answer { get; set; }

        public string Choice { get; set; }

        public bool PositiveAnswerHighlight { get; set; }

        public UserMessageType UserMessageType { get; set; }

        /// <summary>
        /// Without an argument the type is None, the same type the public factories use.
        /// </summary>
        public UserMessageDetail()
        {
            UserMessageType = UserMessageType.None;
        }

        public UserMessageDetail(UserMessageType messageType)
        {
            UserMessageType = messageType;
        }

        /// <summary>
        /// The setter is private, so code outside this class can only set Completed through
        /// Complete.
        /// </summary>
        public bool Completed
        {
            get { return completed; }
            private set { this.ChangeProperty(value, ref completed, "Completed"); }
        }

        public int Progress
        {
            get { return progress; }
            set { this.ChangeProperty(value, ref progress, "Progress"); }
        }

        public string Message
        {
            get { return message; }
            set { this.ChangeProperty(value, ref message, "Message"); }
        }

        /// <summary>
        /// Answer is assigned before Completed changes, so a handler reacting to the Completed
        /// notification already sees the answer.
        /// </summary>
        public void Complete(MessageType answer)
        {
            Answer = answer;
            Completed = true;
        }

        public static UserMessageDetail CreateMessage(UserMessageType userMessageType, params object[] args)
        {
            // The calling thread's UI culture is set to the process default before resources are
            // read, so the texts follow that default; this change stays on the thread after the
            // call returns.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;

            switch (userMessageType)
            {
                case UserMessageType.AccessDenied:
                    // args fill the placeholders of the resource format string; passing fewer
                    // arguments than it has placeholders makes String.Format throw
                    // FormatException.
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.AccessDenied, args), MessageSeverity.Error);


                case UserMessageType.CorruptedFileDetected:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.CorruptedFile, args), MessageSeverity.Error);

                case UserMessageType.Error:
                    // The generic Error, Information and Warning types get empty text, so any text
                    // must be set on the returned detail.
                    return GetOkOnlyDetail(userMessageType, string.Empty, MessageSeverity.Error);

                case UserMessageType.Information:
                    return GetOkOnlyDetail(userMessageType, string.Empty, MessageSeverity.Information);

                case UserMessageType.InstrumentBusy:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.InstrumentIsBusy, args), MessageSeverity.Error);

                case UserMessageType.FileCannotBeSaved:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.FileCannotBeSaved, args), MessageSeverity.Error);

                case UserMessageType.FileNameTooLong:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.FileNameTooLong, args), MessageSeverity.Error);

                case UserMessageType.FileNotFound:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.FileNotFound, args), MessageSeverity.Error);

                case UserMessageType.FolderAccessDenied:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.FolderAccessDenied, args), MessageSeverity.Error);

                case UserMessageType.LiveFiberError:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.LiveFiberError, args), MessageSeverity.Error);

                case UserMessageType.ModuleNotFound:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.ModuleNotFound, args), MessageSeverity.Error);

                case UserMessageType.NetworkLocationNotReached:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.NetworkLocationNotReached, args), MessageSeverity.Error);

                case UserMessageType.NotEnoughSpace:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.NotEnoughSpace, args), MessageSeverity.Error);

                case UserMessageType.PassTestOverride:
                    // This goes through the title overload: the title resource goes into Title,
                    // the message resource into Message, and No is the dismiss answer.
                    return GetYesNoDetail(userMessageType, Resources.TestOverwriteTitle, Resources.TestOverwriteMessage, MessageSeverity.Question);


                case UserMessageType.PathCouldNotBeFound:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.PathCouldNotBeFound, args), MessageSeverity.Error);

                case UserMessageType.Warning:
                    return GetOkOnlyDetail(userMessageType, string.Empty, MessageSeverity.Warning);

                case UserMessageType.RestoreDefaultSettings:
                    // Title is empty here; the text goes into Message, with OK and Cancel offered
                    // and Cancel as the dismiss answer.
                    return GetOkCancelDetail(userMessageType, string.Empty, Resources.RestoreDefaultThresholdsMessage,MessageSeverity.Warning);

                case UserMessageType.UnknownFileType:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.UnknownFileType, args), MessageSeverity.Error);

                case UserMessageType.BatteryTooLowToUpdate:
                    // Some types use a fixed resource text and ignore args.
                    return GetOkOnlyDetail(userMessageType, Resources.BatteryTooLowToUpdate, MessageSeverity.Information);

                case UserMessageType.SSLException:
                    return GetOkOnlyDetail(userMessageType, Resources.SSLException, MessageSeverity.Error);

                case UserMessageType.UnexpectedSoftwareUpdateException:
                    return GetOkOnlyDetail(userMessageType, String.Format(Resources.UnexpectedSoftwareUpdateException, args), MessageSeverity.Error);

                case UserMessageType.NoWifi:
                    return GetOkOnlyDetail(userMessageType, Resources.NoWifi, MessageSeverity.Warning);

                case UserMessageType.NotAuthorizedWhileBusy:
                    return GetOkOnlyDetail(userMessageType, Resources.NotAuthorizedWhileBusy, MessageSeverity.Error);

                default:
                    // Any type without a case here, None included, throws, and the exception
                    // message names the value.
                    throw new ArgumentOutOfRangeException(String.Format("{0}: {1}", "userMessageType", userMessageType));
            }
        }

        private static UserMessageDetail GetProgressDetail(UserMessageType messageType, string message)
        {
            // For progress details the text goes into Title, not Message, and no answers or
            // severity are set.
            return new UserMessageDetail(messageType) { IsProgress = true, Title = message };
        }

        public static UserMessageDetail GetProgressDetail(string message)
        {
            return GetProgressDetail(UserMessageType.None, message);
        }

        /// <summary>
        /// Cancel becomes both the only offered answer and the dismiss answer, even when canCancel
        /// is false.
        /// </summary>
        private static UserMessageDetail GetProgressDetail(UserMessageType messageType, string message, bool canCancel)
        {
            var detail = GetProgressDetail(messageType, message);
            detail.CanCancel = canCancel;
            detail.DismissAnswer = MessageType.Cancel;
            detail.PossibleAnswers = MessageType.Cancel;

            return detail;
        }

        public static UserMessageDetail GetProgressDetail(string message, bool canCancel)
        {
            return GetProgressDetail(UserMessageType.None, message, canCancel);
        }

        private static UserMessageDetail GetDefinedProgressDetail(UserMessageType messageType, string message)
        {
            var detail = GetProgressDetail(messageType, message);
            // Starts from a normal progress detail, so IsProgress is true as well.
            detail.IsProgressDefined = true;
            return detail;
        }

        public static UserMessageDetail GetDefinedProgressDetail(string message)
        {
            return GetDefinedProgressDetail(UserMessageType.None, message);
        }

        /// <summary>
        /// Message is assigned in the object initializer, so it passes through ChangeProperty
        /// before any caller can attach a listener.
        /// </summary>
        private static UserMessageDetail GetOkOnlyDetail(UserMessageType messageType, string message, MessageSeverity severity)
        {
            return new UserMessageDetail(messageType)
            {
                Message = message,
                PossibleAnswers = MessageType.Ok,
                DismissAnswer = MessageType.Ok,
                Severity = severity

            };
        }

        public static UserMessageDetail GetOkOnlyDetail(string message, MessageSeverity severity)
        {
            return GetOkOnlyDetail(UserMessageType.None, message, severity);
        }

        /// <summary>
        /// Builds the two-argument shape first and then adds the title.
        /// </summary>
        private static UserMessageDetail GetOkOnlyDetail(UserMessageType messageType, string title, string message, MessageSeverity severity)
        {
            var detail = GetOkOnlyDetail(messageType, message, severity);
            detail.Title = title;
            return detail;
        }

        public static UserMessageDetail GetOkOnlyDetail(string title, string message, MessageSeverity severity)
        {
            return GetOkOnlyDetail(UserMessageType.None, title, message, severity);
        }

        private static UserMessageDetail GetYesNoDetail(UserMessageType messageType, string message, MessageSeverity severity)
        {
            return new UserMessageDetail(messageType)
            {
                Message = message,
                PossibleAnswers = MessageType.YesNo,
                DismissAnswer = MessageType.No,
                Severity = severity

            };
        }

        public static UserMessageDetail GetYesNoDetail(string message, MessageSeverity severity)
        {
            return GetYesNoDetail(UserMessageType.None, message,severity);
        }

        private static UserMessageDetail GetYesNoDetail(UserMessageType messageType, string title, string message, MessageSeverity severity)
        {
            var detail = GetYesNoDetail(messageType, message, severity);
            detail.Title = title;
            return detail;
        }

        public static UserMessageDetail GetYesNoDetail(string title, string message, MessageSeverity severity)
        {
            return GetYesNoDetail(UserMessageType.None, title, message,severity);
        }

        /// <summary>
        /// Unlike the yes/no and OK-only shapes, this one has no overload that takes a title.
        /// </summary>
        private static UserMessageDetail GetYesNoCancelDetail(UserMessageType messageType, string message, MessageSeverity severity)
        {
            return new UserMessageDetail(messageType)
            {
                Message = message,
                PossibleAnswers = MessageType.YesNoCancel,
                DismissAnswer = MessageType.Cancel,
                Severity = severity
            };
        }

        public static UserMessageDetail GetYesNoCancelDetail(string message, MessageSeverity severity)
        {
            return GetYesNoCancelDetail(UserMessageType.None, message, severity);
        }

        /// <summary>
        /// Unlike the others, this shape sets Title directly in its initializer.
        /// </summary>
        private static UserMessageDetail GetOkCancelDetail(UserMessageType messageType, string title, string message, MessageSeverity severity)
        {
            return new UserMessageDetail(messageType)
            {
                Title = title,
                Message = message,
                PossibleAnswers = MessageType.OkCancel,
                DismissAnswer = MessageType.Cancel,
                Severity = severity
            };
        }

        public static UserMessageDetail GetOkCancelDetail(string title, string message, MessageSeverity severity)
        {
            return GetOkCancelDetail(UserMessageType.None, title, message,severity);
        }

        public override string ToString()
        {
            // Message, Answer and Progress are left out of this summary.
            return string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}", Severity, Title, Choice, UserMessageType, IsProgress, IsProgressDefined, CanCancel);
        }
    }
}
