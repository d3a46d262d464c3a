/*
 * Holds one GATT constant, the MTU of 185 used for the simulator.
 */
namespace Ralsanex.Olx.Core
{
    public static class GattConstants
    {

        public const int SimulatorMtu = 185;
    }
}
