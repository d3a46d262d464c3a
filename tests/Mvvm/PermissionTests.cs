/*
 * Checks PermissionsHandler with a handler whose validation always fails and whose requests return
 * a preset answer while counting how often they are made. The observer asks once more, with force,
 * after a denial that came before it had requested anything. Otherwise it passes the result on to
 * the base class.
 */
using Ralsanex.Mvvm;
using Xunit;

namespace TestFlowMobile.Tests.Mvvm
{
    /// <summary>
    /// Permission checks and requests as the attachment pages and extensions make them.
    /// </summary>
    [Collection("Mvvm process-wide")]
    public class PermissionTests
    {
        private class Handler : PermissionsHandler
        {
            public bool? Answer;
            public int Requests;

            /// <summary>
            /// Validation always fails, so every check goes on to a request.
            /// </summary>
            protected override bool ValidatePermission(ApplicationPermission permission) => false;

            protected override bool? RequestPermission(ApplicationPermission permission, bool force)
            {
                Requests++;
                return Answer;
            }
        }

        /// <summary>Asks once more after a first denial, as the camera and location observers do.</summary>
        private class Observer : PermissionObserver
        {
            public Observer(ApplicationPermission needed) : base(needed) { }

            public override void OnPermissionResult(bool granted)
            {
                // A denial before this observer has requested anything triggers one forced
                // request; any other result goes to the base class.
                if (!granted && !PermissionRequested)
                {
                    RequestPermission(true);
                    return;
                }
                base.OnPermissionResult(granted);
            }

            public override void ShowPermissionReason() { }
        }

        [Fact]
        public void DeniedPermissionIsAskedOnceMoreOnEachValidation()
        {
            var handler = new Handler { Answer = false };
            var observer = new Observer(ApplicationPermission.RequiredCameraPermission);

            handler.ValidateObserverPermission(observer);
            handler.ValidateObserverPermission(observer);

            // Two validations lead to two requests in total, and the permission stays not granted.
            Assert.Equal(2, handler.Requests);
            Assert.False(observer.PermissionGranted);
        }

        [Fact]
        public void AnswerThatComesLaterIsNotReportedAtOnce()
        {
            var handler = new Handler { Answer = null };
            var observer = new Observer(ApplicationPermission.FineLocation);

            // A null answer means the result is not known yet, so PermissionGranted stays null.
            handler.RequestPermission(observer, true);

            Assert.Null(observer.PermissionGranted);
        }
    }
}
