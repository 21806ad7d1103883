// Stand-in for Unity's SystemInfo: describes the headless host (real CPU count, memory and OS; no graphics device).
// deviceUniqueIdentifier: setting "device.id", else an id made once and kept in a file under persistentDataPath.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = HostSettings.Get("device.id", null);
                if (!string.IsNullOrEmpty(id)) return id;
                string file = Path.Combine(Application.persistentDataPath, "device.id");
                lock (typeof(SystemInfo))
                {
                    if (File.Exists(file) && (id = File.ReadAllText(file).Trim()).Length > 0) return id;
                    id = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, id);
                    return id;
                }
            }
        }

        public static string deviceModel => HostSettings.Get("device.model", "Headless " + RuntimeInformation.ProcessArchitecture);
        public static string deviceName => HostSettings.Get("device.name", Environment.MachineName);
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// Derived from the .NET GC's total available memory in MiB, which can be a container or GC
        /// limit rather than the installed RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize =>
            HostSettings.GetInt("system.memory", (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)));
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Fixed at 0, unlike Unity, which reports the CPU frequency in MHz.
        /// </summary>
        public static int processorFrequency => 0;
        /// <summary>
        /// Gives only the process architecture name, where Unity reports the CPU model.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();

        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static bool graphicsMultiThreaded => false;
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 8192;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
        public static int supportedRenderTargetCount => 1;
        public static bool supports2DArrayTextures => false;
        public static bool supports3DTextures => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsAudio => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsGyroscope => false;
        public static bool supportsImageEffects => false;
        public static bool supportsInstancing => false;
        public static bool supportsLocationService => false;
        public static bool supportsMotionVectors => false;
        public static bool supportsRawShadowDepthSampling => false;
        public static bool supportsRenderToCubemap => false;
        public static bool supportsShadows => false;
        public static bool supportsSparseTextures => false;
        public static int supportsStencil => 0;
        public static bool supportsVibration => false;
    }
}
