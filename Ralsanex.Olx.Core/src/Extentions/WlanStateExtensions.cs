/*
 * Converts a WlanState to and from its int value as four BitConverter bytes in machine byte order;
 * ToWlanState reads bytes 0 to 3.
 */
using System;
using System.Text;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Extentions
{
    public static class WlanStateExtensions
    {
        public static byte[] ToBytes(this WlanState state)
            => BitConverter.GetBytes((int) state);

        public static WlanState ToWlanState(this byte[] bytes)
            => (WlanState) BitConverter.ToInt32(bytes, 0);
    }
}
