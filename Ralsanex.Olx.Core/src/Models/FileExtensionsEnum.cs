/*
 * Names the two file kinds, OLX and iOLM, by extension.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum FileExtensionsEnum
    {
        OLX,
        iOLM
    }
}
