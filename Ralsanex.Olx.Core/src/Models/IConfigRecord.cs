/*
 * Stored configuration record: an integer key, a hash-code string and a raw byte blob.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public interface IConfigRecord
    {
        int Id { get; set; }
        String ConfigHashCode { get; set; }
        byte[] Blob { get; set; }
    }
}
