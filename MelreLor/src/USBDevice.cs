using System;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>
    /// What the configured USB devices share: the devices a car or kit ID is read from, the layout
    /// of the head of their settings data (Device.DataType.Data_Settings), and the access and
    /// visibility names the catalogue gives its params.
    /// </summary>
    public static class USBDevice
    {
        public enum DeviceType { LDK, IMMO, RCHARGEABLE }

        // Settings data: the car ID (immobiliser type, 16 bits, low byte first), the kit ID, the
        // IOMap set ID, the mis-protection byte and the output mapping; catalogue params follow.
        public const uint ImmobTypeAddr = 0x0000;
        public const uint ImmoKitIDAddr = 0x0002;
        public const uint IOMAP_SetIDAddr = 0x0003;
        public const byte IOMAP_SetIDBitNum = 0;
        public const byte IOMAP_SetIDSize = 8;
        public const uint MisProtectionAddr = 0x0004;
        public const byte MisProtectionDefault = 0x01;
        public const uint IOMapDataAddr = 0x0008;

        public const byte default_KitID = 0x00;
        public const int default_TestKitIDArray = 1;

        public const string WritableAccess = "public";
        public const string DarknessType = "Darkness";
        public const string TestType = "Test";
        public const string InternalType = "Internal";
        public const string DevourerType = "Devourer";
        public const string HiddenType2 = "Hidden2";

        /// <summary>Puts the mis-protection byte back to its default; true when it changed.</summary>
        public static bool defaultMisProtection(Device device)
        {
            return SetByte(device, MisProtectionAddr, MisProtectionDefault);
        }

        /// <summary>
        /// Writes the IOMap's output mapping (DeviceOMappingData, else its default) where the
        /// device's differs; true when any byte changed.
        /// </summary>
        public static bool checkIOMap(Device device, IOMap ioMap)
        {
            string mapping = ioMap?.DeviceOMappingData ?? ioMap?.DeviceOMappingData_Default;
            if (String.IsNullOrWhiteSpace(mapping))
                return false;

            byte[] data = Utils.StringToByteArray(mapping.Replace(" ", ""));
            bool changed = false;
            for (uint i = 0; i < data.Length; i++)
                changed |= SetByte(device, IOMapDataAddr + i, data[i]);
            return changed;
        }

        private static bool SetByte(Device device, uint address, byte value)
        {
            uint packed = Device.PackValue(address, 0, 8, value);
            if (device.ParameterAvalibility(packed) == AvalibilityState.NotAvalible || device.GetValue(address, 0, 8) == packed)
                return false;
            device.SetValue(packed);
            return true;
        }
    }
}
