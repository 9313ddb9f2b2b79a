// Stand-in for Plugin.BLE, which no registry here serves. The Bluetooth radio is a device: the
// phone stand-in calls Adapter.Advertise when a beacon is near, and the adapter raises
// DeviceDiscovered if it is scanning at that moment.
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
    }

    public class Adapter : IAdapter
    {
        public int ScanTimeout { get; set; }
        public ScanMode ScanMode { get; set; }
        public bool IsScanning { get; private set; }
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public Task StartScanningForDevicesAsync()
        {
            IsScanning = true;
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device) => Task.CompletedTask;

        public Task DisconnectDeviceAsync(IDevice device) => Task.CompletedTask;

        /// <summary>The app that used the radio has ended (the phone starts a new one).</summary>
        public void Reset()
        {
            IsScanning = false;
            DeviceDiscovered = null;
        }

        /// <summary>A beacon near the phone: discovered when the adapter is scanning.</summary>
        public bool Advertise(string name, int rssi)
        {
            if (!IsScanning)
            {
                return false;
            }
            DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = new Beacon(name, rssi) });
            return true;
        }
    }

    public class Beacon : IDevice
    {
        public Beacon(string name, int rssi)
        {
            Name = name;
            Rssi = rssi;
        }

        public string Name { get; }
        public int Rssi { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }

    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        bool IsScanning { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        string Name { get; }
        int Rssi { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }
}
