// Stand-in for the Plugin.DeviceInfo package (Xam.Plugin.DeviceInfo): CrossDeviceInfo.Current.Version
// and Model, answered with this machine's operating-system version and model.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Version { get; }
        string Model { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> implementation = new Lazy<IDeviceInfo>(() => new MachineDeviceInfo());

        public static IDeviceInfo Current
        {
            get { return implementation.Value; }
        }
    }

    class MachineDeviceInfo : IDeviceInfo
    {
        public string Version
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        /// <summary>
        /// The product name the firmware reports (Linux exposes it under /sys); the machine name
        /// where it cannot be read.
        /// </summary>
        public string Model
        {
            get
            {
                const string productName = "/sys/class/dmi/id/product_name";
                try
                {
                    if (File.Exists(productName))
                    {
                        string model = File.ReadAllText(productName).Trim();
                        if (model.Length > 0)
                        {
                            return model;
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                return Environment.MachineName;
            }
        }
    }
}
