// Stand-ins for Plugin.Connectivity, Plugin.Permissions, Plugin.Vibrate and Plugin.DeviceInfo,
// which no registry here serves. The network and the camera permission are set by the phone
// stand-in; the vibration motor is a device and goes to the trace log; the device information is
// this machine's own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Vibrate.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();
    }

    public class Connectivity : IConnectivity
    {
        public bool IsConnected { get; set; } = true;
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new Permissions();
    }

    /// <summary>Granted stands for what the user answers in the permission dialog.</summary>
    public class Permissions : IPermissions
    {
        public Dictionary<Permission, PermissionStatus> Granted { get; } = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // A permission with no entry in Granted reports Granted here, whereas the real plugin
            // asks the operating system.
            return Task.FromResult(Granted.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// No dialog is shown: each permission just gets its current Granted entry, unlike the real
        /// plugin, which prompts the user.
        /// </summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                result[permission] = await CheckPermissionStatusAsync(permission);
            }
            return result;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Vibrate
{
    public static class CrossVibrate
    {
        public static IVibrate Current { get; } = new Vibrate();
    }

    public class Vibrate : IVibrate
    {
        public void Vibration(TimeSpan? duration = null)
        {
            Trace.WriteLine("[vibrate] " + (duration ?? TimeSpan.FromMilliseconds(500)).TotalMilliseconds + " ms");
        }
    }
}

namespace Plugin.Vibrate.Abstractions
{
    public interface IVibrate
    {
        void Vibration(TimeSpan? duration = null);
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo : IDeviceInfo
    {
        public string Id { get; } = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        public string Model { get; } = Environment.MachineName;
        public string Version { get; } = RuntimeInformation.OSDescription;
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Version { get; }
    }
}
