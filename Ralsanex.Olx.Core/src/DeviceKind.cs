/*
 * Enumerates device kinds; Ox1 is first, so it is the default value.
 */
namespace Ralsanex.Olx.Core
{
    public enum DeviceKind
    {
        Ox1,
        SimOx1,
        Fieldblox
    }
}
