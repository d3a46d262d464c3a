using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Login event arguments. Contains the login status and the logged in user.
    /// </summary>
    public class LoginEventArgs: EventArgs
    {
        /// <summary>
        /// All properties start unset and are filled in by whoever raises the login event.
        /// </summary>
        public LoginEventArgs()
        {
        }

        /// <summary>
        /// Whether the session is online or offline is decided by the sender; this only carries it.
        /// </summary>
        public LoginMode CurrentloginMode { get; set; }

        /// <summary>
        /// Gets or sets the current logged in user email.
        /// </summary>
        /// <value>The current logged in user.</value>
        public string CurrentLoggedInUser { get; set; }

        /// <summary>
        /// Gets or sets the current logged in user account.
        /// </summary>
        /// <value>The current logged in user account.</value>
        public string CurrentLoggedInUserAccount { get; set; }

    }
}
