/*
 * Bit flags for the left and right link element images; every value here fits in int.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    [Flags]
    public enum LinkElementLeftRightImages
    {
        None = 0,
        Connector_On = 0x0001,
        Connector_Off = 0x0002,
        Fiber_On = 0x0004,
        Fiber_Off = 0x0008,
        Outoffrange_On = 0x0010,
        Outoffrange_Off = 0x0020,
        OX1 = 0x0040,
        OX1Cropped = 0x0080
    }
}
