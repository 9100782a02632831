using System;
using System.Collections.Generic;
using System.Linq;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>Car IDs of a blank EEPROM, and the access given to a param no device can reach.</summary>
    public static class PSAEeprom
    {
        public const ushort ZERO_IEEPROMTYPE = 0x0000;
        public const ushort ZERO2_IEEPROMTYPE = 0xFFFF;
        public const string InaccessibleAccess = "inaccessible";
    }

    /// <summary>
    /// The car the settings fall back to when a device's car ID is in no catalogue entry: it has
    /// no adapters, so no device gets params for it. GeneralAdapterID names the adapter that marks
    /// the modification holding every device's general params.
    /// </summary>
    public static class CarParser
    {
        public const string GeneralAdapterID = "GENERAL";
        public static readonly Modification DefaultModification = new Modification { Id = String.Empty, Adapters = new Adapter[0] };
        public static readonly Model DefaultModel = new Model { Name = String.Empty, Modifications = new[] { DefaultModification } };
        public static readonly Manufacturier DefaultManufacturier = new Manufacturier { Name = String.Empty, Models = new[] { DefaultModel } };
    }

    /// <summary>The same flag as Program.Darkness.</summary>
    public static class Darkness
    {
        public static bool IsDarkness { get { return Program.Darkness; } }
    }

    public enum LogType { Default, Warning }

    /// <summary>Appends timestamped lines to the log file (FileName, in the working directory).</summary>
    public static class Log
    {
        public static string FileName = "MelreLor.log";
        private static readonly object locker = new object();

        public static void File(LogType type, string text)
        {
            lock (locker)
                System.IO.File.AppendAllText(FileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type}: {text}{Environment.NewLine}");
        }
    }

    /// <summary>
    /// The program's string table. Its texts are not part of this source, so every entry reads as
    /// empty text.
    /// </summary>
    public static class Language
    {
        public class Entry
        {
            public string Value { get; set; } = String.Empty;
        }

        public class Table
        {
            private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
            public Entry this[int index] { get { return entries.TryGetValue(index, out Entry entry) ? entry : new Entry(); } }
        }

        public static readonly Table Strings = new Table();
    }

    /// <summary>
    /// Translation of the texts a window shows. The translations are not part of this source, so
    /// a text stays as it is written.
    /// </summary>
    public static class Lang
    {
        public const string ApplicationName = "MelreLor";

        public static string tr(string text)
        {
            return text;
        }
    }

    public static class General
    {
        /// <summary>The IOMap set ID in a device value (its low byte); 0 means none.</summary>
        public static uint? getIOMap_SetID(int value)
        {
            uint id = (uint)value & 0xFF;
            return id == 0 ? (uint?)null : id;
        }

        /// <summary>The IOMap of the modification's adapter whose IOMap set ID this is.</summary>
        public static IOMap getIOMap(Modification modification, int setID)
        {
            uint? id = getIOMap_SetID(setID);
            return modification?.Adapters?.Where(x => id != null && x.IOMap_SetID == id && x.AdditionalSettings != null)
                .SelectMany(x => x.AdditionalSettings).Select(x => x.IOMap).FirstOrDefault(x => x != null);
        }
    }

    public static class InternalVersions
    {
        /// <summary>Device software by firmware version (major in the high byte).</summary>
        public enum Software { GalaHavaTa_v2_23 = 0x0217 }
    }

    public enum AvalibilityState { NotAvalible, Avalible }
}
