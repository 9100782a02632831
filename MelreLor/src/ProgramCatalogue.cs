using System;
using System.Linq;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>
    /// Build flags and the car and kit ID rules. A car ID is 16 bits; 0xFFFE and above stand for
    /// no particular car (Dark_NoCarID is the one used for it). A kit ID of 0 means no kit;
    /// KitMaximum is the highest regular kit, higher ones are extra kits.
    /// </summary>
    static partial class Program
    {
        public static bool TestVersion = false;
        public static bool Darkness = false;

        public const ushort Dark_NoCarID = 0xFFFE;
        public const byte Dark_NoKitID = 0x00;
        public const byte KitMaximum = 0x7F;

        /// <summary>The folder of the program's executable, where its data files ship.</summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar); }
        }

        /// <summary>The first car ID of an ID settings entry.</summary>
        public static ushort GetCarID(IDSettingsType idSettings)
        {
            return (ushort)(ImmoControl.Number(idSettings.StartCarID) ?? 0);
        }

        /// <summary>The car ID of the entry's modification number <paramref name="modification"/>.</summary>
        public static ushort GetCarID(IDSettingsType idSettings, ushort modification)
        {
            return (ushort)Math.Min(GetCarID(idSettings) + modification, ushort.MaxValue);
        }

        /// <summary>Car IDs are kept in the form the devices hold them.</summary>
        public static ushort GetCarID(ushort carID)
        {
            return carID;
        }

        public static ushort GetModificationMaximum(IDSettingsType idSettings)
        {
            return (ushort)(ImmoControl.Number(idSettings.ModificationMaximum) ?? 0);
        }

        public static bool IsGeneralModification(string id)
        {
            return id == CarParser.GeneralAdapterID;
        }

        public static bool IsGeneralModification(ushort carID)
        {
            return carID >= Dark_NoCarID && carID != PSAEeprom.ZERO2_IEEPROMTYPE;
        }

        public static bool IsNonCarID(ushort carID)
        {
            return carID == PSAEeprom.ZERO_IEEPROMTYPE || carID == PSAEeprom.ZERO2_IEEPROMTYPE || IsGeneralModification(carID);
        }

        public static bool IsDarkCarID(ushort carID)
        {
            return carID == Dark_NoCarID;
        }

        public static bool IsDarkKitID(byte kitID)
        {
            return kitID == Dark_NoKitID;
        }

        public static bool IsExtraKit(byte kitID)
        {
            return kitID > KitMaximum;
        }

        /// <summary>A kit modification's Id is the highest kit ID it serves.</summary>
        public static bool IsKitGreaterThan(byte kitID, string id)
        {
            return kitID > (ImmoControl.Number(id) ?? 0);
        }

        /// <summary>Hex numbers separated by spaces or '-', e.g. "0300 03FF".</summary>
        public static ushort[] SplitUShort(string text)
        {
            return text.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries).Select(x => (ushort)Utils.X2UInt32(x)).ToArray();
        }

        /// <summary>
        /// Reads the ID settings of the LDK key. No key is attached here, so it reads as a blank
        /// EEPROM and the device is not identified through it.
        /// </summary>
        public static ushort ReadLDKDeviceHWIDSettings()
        {
            return PSAEeprom.ZERO_IEEPROMTYPE;
        }
    }
}
