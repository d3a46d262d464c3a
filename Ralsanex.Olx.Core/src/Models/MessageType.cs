/*
 * Message box button sets as bit flags, where single buttons are distinct bits.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    [Flags]
    public enum MessageType
    {
        None                                    = 0x0000,
        Ok                                      = 0x0001,
        Cancel                                  = 0x0002,
        Yes                                     = 0x0004,
        No                                      = 0x0008,
        Abort                                   = 0x0020,
        Retry                                   = 0x0040,
        /// <summary>
        /// The combined members are ORs of single buttons: OkCancel 0x3 = Ok | Cancel, YesNo 0xC =
        /// Yes | No, and YesNoCancel 0xE = Cancel | Yes | No.
        /// </summary>
        OkCancel                                = 0x0003,
        YesNo                                   = 0x000C,
        YesNoCancel                             = 0x000E
    }
}
