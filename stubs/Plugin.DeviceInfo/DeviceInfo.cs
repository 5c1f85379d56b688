// Stand-in for Plugin.DeviceInfo: this machine is the device.
using System.Security.Cryptography;
using System.Text;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string DeviceName => Environment.MachineName;

        // A stable id of the device, as Android's is: derived from the machine's name.
        public string Id { get; } = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)))[..16].ToLowerInvariant();

        public Idiom Idiom => Idiom.Phone;
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Idiom { Unknown, Phone }
}
