/*
 * Power modes of the device; Normal is 0 and so is the default.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum PowerMode
    {
        Normal, EnergySaver, Sleep, Resume, ResumeAutomatic, Shutdown
    }
}
