/*
 * Hands phone numbers, web pages and e-mail addresses to the device's dialer, browser and mail
 * apps through Xamarin.Essentials, logging any exception instead of passing it on. Page and mail
 * requests run on the UI thread. Their try sits inside the async lambda, so failures after the
 * await are still caught.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Xamarin.Essentials;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    class ExternalCommunicationService : IExternalCommunicationService
    {
        public void ShowDialer(string phoneNumber)
        {
            try
            {
                PhoneDialer.Open(phoneNumber);
            }
            catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }

        public void OpenPage(string pageURL)
        {
            TaskRunner.Current.RunOnUiThread(async () =>
            {
                try
                {
                    await Launcher.OpenAsync(pageURL);
                }
                catch (Exception e)
                {
                    Log.LogException(this, e);
                }
            });
        }

        public void WriteEmail(string emailAddress)
        {
            TaskRunner.Current.RunOnUiThread(async () =>
            {
                try
                {
                    // The message has the single recipient only; subject and body are left for the
                    // user to fill in the mail app.
                    EmailMessage email = new EmailMessage
                    {
                        To = new List<string>() {emailAddress}
                    };
                    await Email.ComposeAsync(email);
                }
                catch (Exception e)
                {
                    Log.LogException(this, e);
                }
            });
        }
    }
}
