/*
 * Reads per-component temperature settings from a JSON profile accessed dynamically: whether a
 * component is supported and by which method, and where its SuperIO register sits. Both readers
 * look the component name up under "Temperature" and return a struct filled from that entry.
 */
using System;

namespace ProactiveMonitoringLibrary.DeviceProfile
{
    public class TemperatureDeviceProfile
    {
        public struct SupportConfiguration
        {
            public string Component;
            public bool Supported;
            public string Method;
        }


        public static SupportConfiguration ReadSupportConfiguration(string Item, dynamic JsonReader)
        {
            SupportConfiguration Config = new SupportConfiguration();

            Config.Component = Item;
            // Keys and value types are checked only at runtime.
            Config.Supported = JsonReader["Temperature"][Item]["Supported"];
            Config.Method = JsonReader["Temperature"][Item]["Method"];

            return Config;
        }




        public struct SuperIOConfiguration
        {
            public string Component;
            public int BaseAddressMSB;
            public int BaseAddressLSB;
            public int Index;
            public int Offset;
        }

        public static SuperIOConfiguration ReadSuperIOConfiguration(string Item, dynamic JsonReader)
        {
            SuperIOConfiguration Config = new SuperIOConfiguration();
            
            Config.Component = Item;
            // The base address halves come from the profile's top level, so every component shares
            // them; only Index and Offset differ per component.
            Config.BaseAddressMSB = JsonReader["BaseAddressMSB"];
            Config.BaseAddressLSB = JsonReader["BaseAddressLSB"];
            Config.Index          = JsonReader["Temperature"][Item]["SuperIO"]["Index"];
            Config.Offset         = JsonReader["Temperature"][Item]["SuperIO"]["Offset"];

            return Config;
        }

    }
}
