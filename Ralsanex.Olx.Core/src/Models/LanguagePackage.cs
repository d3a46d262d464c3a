/*
 * Language packages; All has the value 0 and so is the default.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum LanguagePackage
    {
        All, // Backward compatibility
        Chinese    
    }
}
