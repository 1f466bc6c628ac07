// Stand-in for the game engine (UnityEngine): SystemInfo, written from the game's callers.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    // Read from the machine the stand-in runs on; there is no graphics device.
    public static class SystemInfo
    {
        static string s_Id;

        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + RuntimeInformation.OSDescription; } }
        public static string deviceName { get { return System.Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static string graphicsDeviceVersion { get { return "Null"; } }

        // A hash of the machine's id (or its name), stable on this machine.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id == null)
                {
                    string src = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : System.Environment.MachineName;
                    s_Id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(src))).ToLowerInvariant();
                }
                return s_Id;
            }
        }
    }
}
