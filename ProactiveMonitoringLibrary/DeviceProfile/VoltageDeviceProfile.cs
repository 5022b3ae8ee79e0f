/*
 * Builds voltage settings for one named component out of a dynamic, JSON-like reader. One struct
 * holds whether and how the component is supported, and the other holds its Super I/O register
 * location. The two read methods are independent and share only the "Voltage" section keyed by
 * item name.
 */
using System;

namespace ProactiveMonitoringLibrary.DeviceProfile
{
    public class VoltageDeviceProfile
    {
        public struct SupportConfiguration
        {
            public string Component;
            public bool Supported;
            public string Method;
            public double ReferenceValue;
        }

        public struct SuperIOConfiguration
        {
            public string Component;
            public int BaseAddressMSB;
            public int BaseAddressLSB;
            public int Index;
            public int Offset;
        }

        /// <summary>
        /// Every value comes from the "Voltage" section for this item, and because JsonReader is
        /// dynamic, each conversion to the field type is bound only at runtime.
        /// </summary>
        public static SupportConfiguration ReadSupportConfiguration(string Item, dynamic JsonReader)
        {
            return new SupportConfiguration
            {
                Component = Item,
                Supported = JsonReader["Voltage"][Item]["Supported"],
                Method = JsonReader["Voltage"][Item]["Method"],
                ReferenceValue = JsonReader["Voltage"][Item]["ReferenceValue"]
            };
        }

        /// <summary>
        /// The base address halves come from the top level of the reader, so every item gets the
        /// same pair; only Index and Offset are read per item.
        /// </summary>
        public static SuperIOConfiguration ReadSuperIOConfiguration(string Item, dynamic JsonReader)
        {
            return new SuperIOConfiguration
            {
                Component = Item,
                BaseAddressMSB = JsonReader["BaseAddressMSB"],
                BaseAddressLSB = JsonReader["BaseAddressLSB"],
                Index = JsonReader["Voltage"][Item]["SuperIO"]["Index"],
                Offset = JsonReader["Voltage"][Item]["SuperIO"]["Offset"]
            };
        }
    }
}
