/*
 * Bit flags choosing the center images of link elements. Most element types have an _On and an
 * _Off bit, while A, B, AB and ReferenceAB are single bits.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    [Flags]
    public enum LinkElementCenterImages : long
    {
        /// <summary>
        /// Values reach 0x1000000000, so the enum is a long.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each member is a distinct power of two, so images combine with bitwise OR, e.g.
        /// Splice_On | A = 0x40400.
        /// </summary>
        Unknown_On = 0x0001,
        Unknown_Off = 0x0002,
        Unexpected_On = 0x0004,
        Unexpected_Off = 0x0008,
        Bulkhead_On = 0x0010,
        Bulkhead_Off = 0x0020,
        Coupler_On = 0x0040,
        Coupler_Off = 0x0080,
        Outoffrange_On = 0x0100,
        Outoffrange_Off = 0x0200,
        Splice_On = 0x0400,
        Splice_Off = 0x0800,
        Splitter1N_On = 0x1000,
        Splitter1N_Off = 0x2000,
        Splitter2N_On = 0x4000,
        Splitter2N_Off = 0x8000,
        Switch_On = 0x10000,
        Switch_Off = 0x20000,
        A = 0x40000,
        B = 0x80000,
        AB = 0x100000,
        Macrobend_On = 0x200000,
        Macrobend_Off = 0x400000,
        Group_On = 0x800000,
        Group_Off = 0x1000000,
        Fiber_On = 0x2000000,
        Fiber_Off = 0x4000000,
        Other_On = 0x8000000,
        Other_Off = 0x10000000,
        Launch_On = 0x20000000,
        Launch_Off = 0x40000000,
        /// <summary>
        /// 0x80000000 is 2^31, just past the range of int; the values from here up to ReferenceAB
        /// at 0x2000000000 (2^37) fit only because the base type is long.
        /// </summary>
        Restart_On = 0x80000000,
        Restart_Off = 0x100000000,
        EndFiber_On = 0x200000000,
        EndFiber_Off = 0x400000000,
        PreExistingFailure_On = 0x800000000,
        PreExistingFailure_Off = 0x1000000000,
        ReferenceAB = 0x2000000000,
    }
}
