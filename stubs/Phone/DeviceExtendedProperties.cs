// Stands in for Microsoft.Phone.Info.DeviceExtendedProperties (Windows Phone 7): facts about the
// device. Each answer is read from this machine.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceManufacturer":
                    return RuntimeInformation.OSDescription;
                case "DeviceName":
                    return Environment.MachineName;
                case "DeviceFirmwareVersion":
                    return Environment.OSVersion.VersionString;
                case "DeviceHardwareVersion":
                    return RuntimeInformation.OSArchitecture.ToString();
                case "DeviceTotalMemory":
                    return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                default:
                    // As on the phone, an unknown name is an error.
                    throw new ArgumentOutOfRangeException("propertyName");
            }
        }
    }
}
