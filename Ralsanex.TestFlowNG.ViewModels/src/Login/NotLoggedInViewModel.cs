/*
 * Shows how long the app has waited for its login state. A background loop started in the
 * constructor updates Timer every half second with the seconds since construction, until
 * LoginModel.IsLoggedIn has a value.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public class NotLoggedInViewModel : BaseViewModel
    {
        public static readonly string PropertyTimer = "Timer";
        private readonly LoginModel _loginModel;
        private readonly int _startTick;
        private string _timer;

        public NotLoggedInViewModel(LoginModel loginModel)
        {
            _loginModel = loginModel;
            // Shows "0" until the first pass of the loop sets a formatted value.
            _timer = 0.ToString();
            _startTick = Environment.TickCount;

            RefreshTimer();
        }

        public string Timer
        {
            get { return _timer; }
            private set { ChangeProperty(PropertyTimer, value, ref _timer); }
        }

        private void RefreshTimer()
        {
            TaskRunner.Current.RunNotOnUiThread(delegate
            {
                while (!_loginModel.IsLoggedIn.HasValue)
                {
                    // TickCount is in milliseconds, so 2500 ms elapsed gives 2.5 seconds,
                    // formatted with the "F" fixed-point specifier.
                    var elapsedMilliseconds = Environment.TickCount - _startTick;
                    Timer = (elapsedMilliseconds/1000f).ToString("F");
                    TaskRunner.Current.Sleep(500);
                }
            });
        }
    }
}
