/*
 * Reads the PowerIndicator section of a dynamically typed JSON object into two plain structs: one
 * says whether the feature is supported and by which method, the other holds address and offset
 * pairs for Power1 and Power2 under SuperIO.
 */
using System.Management;

namespace ProactiveMonitoringLibrary.DeviceProfile
{
    /// <summary>
    /// Device Profile implementation for PowerIndicator
    /// </summary>
    public class PowerIndicatorDeviceProfile
    {
        public struct SupportConfiguration
        {
            public bool Supported;
            public string Method;
        }

        public static SupportConfiguration ReadSupportConfiguration(dynamic JsonReader)
        {
            SupportConfiguration s = default;
            // Values are bound at run time, so a key whose value cannot convert to bool or string
            // fails here, not at compile time.
            s.Supported = JsonReader["PowerIndicator"]["Supported"];
            s.Method = JsonReader["PowerIndicator"]["Method"];
            return s;
        }

        public struct SuperIOConfiguration
        {
            public int P1Address;
            public int P1Offset;
            public int P2Address;
            public int P2Offset;
        }

        public static SuperIOConfiguration ReadSuperIOConfiguration(dynamic JsonReader)
        {
            SuperIOConfiguration s = default;
            // Each field follows PowerIndicator, SuperIO, then Power1 or Power2, then Address or
            // Offset.
            s.P1Address = JsonReader["PowerIndicator"]["SuperIO"]["Power1"]["Address"];
            s.P1Offset = JsonReader["PowerIndicator"]["SuperIO"]["Power1"]["Offset"];
            s.P2Address = JsonReader["PowerIndicator"]["SuperIO"]["Power2"]["Address"];
            s.P2Offset = JsonReader["PowerIndicator"]["SuperIO"]["Power2"]["Offset"];
            return s;
        }

    }
}
