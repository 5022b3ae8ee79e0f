/*
 * Builds a SupportConfiguration for one named item from the ChassisIntrusion section of a parsed
 * device profile, holding the item name, whether it is supported and its method string.
 */
namespace ProactiveMonitoringLibrary.DeviceProfile
{
    public class ChassisIntrusionDeviceProfile
    {
        public struct SupportConfiguration
        {
            public string Component;
            public bool Supported;
            public string Method;
        }

        public static SupportConfiguration ReadSupportConfiguration(string Item, dynamic JsonReader)
        {
            SupportConfiguration sConfig = new SupportConfiguration();

            sConfig.Component = Item;
            // These dynamic lookups and casts are resolved only at runtime, so a missing item or a
            // non-convertible value throws here.
            sConfig.Supported = (bool)JsonReader["ChassisIntrusion"][Item]["Supported"];
            sConfig.Method = (string)JsonReader["ChassisIntrusion"][Item]["Method"];

            return sConfig;
        }
    }
}
