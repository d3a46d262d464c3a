/*
 * Stored setting as a key and value, both of them strings.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public interface ISettingRecord
    {
        String Id { get; set; }
        String Value { get; set; }
    }
}
