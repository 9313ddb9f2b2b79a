/*
 * Platform hook that hands out a Plugin.BLE IBluetoothLE through Current.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace SolvoRix.Utils
{
    public interface IARBlutoothLE
    {
		IBluetoothLE Current();
    }
}
