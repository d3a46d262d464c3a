/*
 * Event data that hands a passkey string to user-confirmation request handlers.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public class UserConfirmationRequestEventArgs : EventArgs
    {
        public string PassKey { get; private set; }

        public UserConfirmationRequestEventArgs(string passkey)
        {
            // Stored as given, with no check, so null passes through.
            PassKey = passkey;
        }
    }
}
