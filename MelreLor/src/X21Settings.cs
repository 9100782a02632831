/*
 * Keeps a device's settings as a list of PropertyGridSetting entries and moves them to and from
 * text made of "name=value" lines. The list starts with the built-in entries and grows through
 * AddSettings, which also records entries whose typeName is "Main.UndefinedSetting" in a separate
 * name-to-text dictionary. LoadSettingsData, reached through the SettingsData setter, writes
 * parsed values back into matching entries or into that dictionary; EqualsTo compares such text
 * with the current values, and GetSettingsData produces it. Each value is parsed and printed
 * according to its entry's typeName string. CANSpeedTypeConverter offers a fixed set of CAN speeds
 * that carry a " kbit/s" suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace MelreLor
{
    /// <summary>
    /// Offers the CAN bus speeds in kbit/s, shown as e.g. "500 kbit/s".
    /// </summary>
    public class CANSpeedTypeConverter : UInt16Converter
    {
        /// <summary>
        /// These are the only values offered, and because GetStandardValuesExclusive returns true,
        /// a grid editor limits the choice to this list.
        /// </summary>
        private static readonly UInt16[] speeds = { 10, 20, 33, 50, 83, 100, 125, 250, 500, 800, 1000 };

        public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(speeds);
        }

        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        Object value, Type destType)
        {
            // Only UInt16 values converted to string get the suffix, e.g. 500 becomes "500
            // kbit/s"; any other pair goes to UInt16Converter.
            return destType == typeof(string) && value is UInt16 ? value + " kbit/s" : base.ConvertTo(context, culture, value, destType);
        }

        public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value)
        {
            // Reverses ConvertTo: "500 kbit/s" loses its suffix and spaces and parses to 500.
            // Plain "500" parses as well, and non-numeric text makes UInt16.Parse throw.
            return value is string ? UInt16.Parse(((string)value).Replace("kbit/s", "").Trim()) : base.ConvertFrom(context, culture, value);
        }
    }

    public class X21Settings
    {
        /// <summary>
        /// Holds built-in and added entries in insertion order. GetSetting returns the first match,
        /// so this order decides which of two entries with the same name is found.
        /// </summary>
        private List<PropertyGridSetting> settings;

        private PropertyGridSetting[] baseSettings = new PropertyGridSetting[]
        {
            // Please use UNIQUE key

            // Main
            new PropertyGridSetting("Main.Version",         typeof(string),              "1.3a",  "UITitle",  "Main", "Version", "Device"),
        };

        // to view hidden "undefined properties" necessary for related software
        // (their removing can cause malfunction)
        private Dictionary<string, string> undefinedProperties;

        #region Initialization

        public X21Settings()
        {
            settings = new List<PropertyGridSetting>();
            undefinedProperties = new Dictionary<string, string>();
            // Built-in entries go first, so a later entry with the same name stays in the list but
            // is hidden from GetSetting.
            Settings.AddRange(baseSettings);
        }

        /// <summary>
        /// Every entry in the array is appended at the end, even one whose name is already present.
        /// The duplicate check below only decides whether an undefined entry is registered in the
        /// dictionary. This array's own entries are not in the list during the loop, so two
        /// undefined entries with the same name in one array make Dictionary.Add throw.
        /// </summary>
        public void AddSettings(PropertyGridSetting[] additionalSettings)
        {
            // first undefined properties are separated
            foreach (PropertyGridSetting newSetting in additionalSettings)
            {
                // for SN and FIN "undefined properties" should appear in both.
                if ((newSetting.name == "Main.SN") || (newSetting.name == "Main.FIN"))
                {
                    // GetSetting finds the earlier SN or FIN entry, if there is one, so that entry
                    // receives the undefined properties of the new one.
                    PropertyGridSetting oldSetting = GetSetting(newSetting.name);
                    // Only an entry already in the list takes the new entry's undefinedProperties;
                    // the new entry itself is still appended afterwards.
                    if (oldSetting != null)
                        oldSetting.undefinedProperties = newSetting.undefinedProperties;
                }

                // A name already in the list is not registered again, and this check also matches
                // list names whose spaces have been removed.
                if (GetSetting(newSetting.name) != null)
                    continue;

                // Entries of this type need a non-null value, because ToString on a null value
                // would throw here.
                if (newSetting.typeName == "Main.UndefinedSetting")
                    undefinedProperties.Add(newSetting.name, newSetting.value.ToString());
            }

            // others settings usage
            Settings.AddRange(additionalSettings);
        }

        #endregion 
        #region Get_methods

        public List<PropertyGridSetting> Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public PropertyGridSetting GetSetting(string name)
        {
            foreach (PropertyGridSetting setting in settings)
            {
                // Only the stored name has its spaces stripped, so an entry "Main Foo" is found by
                // "Main Foo" or "MainFoo". The search is linear and returns the first hit, or null
                // when nothing matches.
                if ((setting.name == name) || (setting.name.Replace(" ", "") == name))
                    return setting;
            }

            return null;
        }

        public string GetUndefinedProperty(string name)
        {
            // Returns null for an unknown name instead of throwing.
            if (undefinedProperties.ContainsKey(name))
                return undefinedProperties[name];

            return null;
        }

        public string[] GetHexStringSettingsNames()
        {
            List<string> names = new List<string>();
            foreach (PropertyGridSetting setting in settings)
            {
                // Names are returned in list order, and a name appears once for each matching
                // entry.
                if (setting.typeName == "HexString")
                {
                    names.Add(setting.name);
                }
            }

            return names.ToArray();
        }

        #endregion

        #region SetSettingsData

        public string SettingsData
        {
            // This property is write-only: assigning text loads it, and GetSettingsData produces
            // text in the same format.
            set { LoadSettingsData(value); }
        }

        /// <summary>
        /// Checks saved "name=value" lines against the current values. Lines without '=' and
        /// unknown names are ignored, so empty text returns true. The value is the text after the
        /// first '='.
        /// </summary>
        public bool EqualsTo(string settingsStr)
        {
            // Splitting on both CR and LF and dropping empty pieces lets CRLF, LF and blank lines
            // all work.
            string[] settingsArr = settingsStr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string setStr in settingsArr)
            {
                // The limit of 2 keeps any later '=' in the value, e.g. "A=b=c" gives name "A" and
                // value "b=c".
                string[] pair = setStr.Split(new[] { '=' }, 2);
                if (pair.Length < 2)
                    continue;

                // A dotted name is also tried with the dots turned into spaces, so "Main.X" can
                // match an entry named "Main X".
                PropertyGridSetting setting = GetSetting(pair[0]) ?? GetSetting(pair[0].Replace(".", " "));
                if (setting != null)
                {
                    // For these prefixes, "NA" is not compared. It is written into the entry, so
                    // EqualsTo can change the value it is checking.
                    if ((pair[1] == "NA") && (setting.name.StartsWith("Wlb")))
                        setting.value = "NA";
                    else if ((pair[1] == "NA") && (setting.name.StartsWith("Wln")))
                        setting.value = "NA";
                    else if ((pair[1] == "NA") && (setting.name.StartsWith("Tracker")))
                        setting.value = "NA";
                    else if (setting.typeName == "UInt16")
                    {
                        // The unboxing casts need the value to hold exactly that type, and a null
                        // value makes them throw.
                        if (PropertyGridSetting.ParseUInt16(pair[1]) != (UInt16)setting.value)
                            return false;
                    }
                    else if (setting.typeName == "Byte")
                    {
                        if (PropertyGridSetting.ParseByte(pair[1]) != (byte)setting.value)
                            return false;
                    }
                    else if (setting.typeName == "Boolean")
                    {
                        if (bool.Parse(pair[1]) != (bool)setting.value)
                            return false;
                    }
                    else if (setting.typeName == "UInt32")
                    {
                        if (PropertyGridSetting.ParseUInt32(pair[1]) != (UInt32)setting.value)
                            return false;
                    }
                    else if (setting.typeName == "HexString")
                    {
                        byte[] parsed = PropertyGridSetting.ParseHexString(pair[1]);
                        byte[] current = (byte[])setting.value;
                        // Two nulls count as equal and one null as different; otherwise the bytes
                        // are compared in order.
                        if (((parsed == null) || (current == null)) ? (parsed != current) : !parsed.SequenceEqual(current))
                            return false;
                    }
                    else
                    {
                        // Any other type is compared as text, so the saved text must equal
                        // ToString exactly; a null value is empty text, as GetSettingsData writes it.
                        if (pair[1] != (setting.value ?? "").ToString())
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Names held in the undefined dictionary are overwritten there and never change the list.
        /// Other lines update the first matching entry, and unknown names are ignored.
        /// </summary>
        protected void LoadSettingsData(string settingsStr)
        {
            string[] settingsArr = settingsStr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string setStr in settingsArr)
            {
                string[] pair = setStr.Split(new[] { '=' }, 2);
                if (pair.Length < 2)
                    continue;

                if (!undefinedProperties.ContainsKey(pair[0]))
                {
                    PropertyGridSetting setting = GetSetting(pair[0]);
                    // The entry's typeName picks the parser. Other types store the text with each
                    // escaped "\n" turned back into CRLF, which reverses GetSettingsData.
                    // bool.Parse throws on text other than true or false, and this stops the load
                    // with the earlier lines already applied.
                    if (setting != null)
                    {
                        // only normalized setting values are acceptable here
                        if (setting.typeName == "UInt16")
                            setting.value = PropertyGridSetting.ParseUInt16(pair[1]);
                        else if (setting.typeName == "Byte")
                            setting.value = PropertyGridSetting.ParseByte(pair[1]);
                        else if (setting.typeName == "Boolean")
                            setting.value = bool.Parse(pair[1]);
                        else if (setting.typeName == "UInt32")
                            setting.value = PropertyGridSetting.ParseUInt32(pair[1]);
                        else if (setting.typeName == "HexString")
                            setting.value = PropertyGridSetting.ParseHexString(pair[1]);
                        else
                            setting.value = pair[1].Replace("\\n", "\r\n").Replace("\r\r", "\r");
                    }
                }
                else
                    undefinedProperties[pair[0]] = pair[1];
            }
        }
        #endregion
        #region GetSettingsData

        /// <summary>
        /// With hidePrivateData false, the undefined properties are written first and then every
        /// entry. With it true, the undefined properties are left out and only entries whose
        /// IsPublic is true are written.
        /// </summary>
        public string GetSettingsData(Boolean hidePrivateData)
        {
            // An entry whose name ends one of these paths is written by plain concatenation and
            // skips the typed formatting below. Because the match uses EndsWith, a name such as
            // "Frequency" matches "/Main/Frequency" and every other path that ends with it.
            string[] settings2share = new string[]
            {
                "/Main/Frequency",
                "/Main/USB_MTLK2_Frequency",
                "/Main/USB_MTLK2_DataRate",
                "/Main/USB_MTLK2_Bandwidth",
                "/Main/USB_MTLK2_FECType",
                "/Main/USB_MTLK2_GuardInterval",
                "/Main/USB_MTLK2_FFT",
                "/Main/USB_MTLK2_Power",
                "/Main/USB_MTLK3_CentralizedMode",
                "/Main/USB_MTLK3_Peer1_SN",
                "/Main/USB_MTLK3_Peer2_SN",
                "/Main/USB_MTLK3_Power",
                "/Main/USB_MTLK3_DataRate",
                "/Main/USB_MTLK3_Bandwidth",
                "/Main/USB_MTLK3_FECType",
                "/Main/USB_MTLK3_GuardInterval",
                "/Main/USB_MTLK3_FFT",
                "/Main/USB_MTLK2_Hop_Enable",
                "/Main/USB_MTLK2_Sequence_Number",
                "/Main/BT_MTLK_Frequency",
                "/Main/BT_MTLK_DataRate",
                "/Main/BT_MTLK_Bandwidth",
                "/Main/BT_MTLK_FECType",
                "/Main/BT_MTLK_GuardInterval",
                "/Main/BT_MTLK_FFT",
                "/Main/BT_MTLK_Power",
                "/Main/BT_MTLK_HackMode",
                "/Main/BT_MTLK_Distance",
                "/Main/Peer1_MAC",
                "/Main/Peer2_MAC",
                "/Main/Peer3_MAC",
                "/Main/Peer4_MAC",
                "/Main/BT_MTLK_Hop_Enable",
                "/Main/BT_MTLK_Sequence_Number",
            };

            string[] hexSettingsNames = GetHexStringSettingsNames();

            StringBuilder strb = new StringBuilder();

            if (!hidePrivateData)
                foreach (KeyValuePair<string, string> undefSetting in undefinedProperties)
                    strb.AppendLine(undefSetting.Key + "=" + undefSetting.Value);

            foreach (PropertyGridSetting setting in settings)
            {
                if (hidePrivateData &&
                    (!setting.IsPublic))
                    continue;
                int i;
                for (i = 0; i < settings2share.Length; i++)
                    if (settings2share[i].EndsWith(setting.name))
                        break;
                if (i < settings2share.Length)
                {
                    // Concatenation writes a null value as empty text and otherwise uses ToString,
                    // and line breaks in text are not escaped on this path.
                    strb.AppendLine(setting.name + "=" + setting.value);
                    continue;
                }

                // A null value is written as "name=". For untyped entries, EqualsTo treats that as
                // equal to an empty text.
                if (setting.value == null)
                {
                    strb.AppendLine(setting.name + "=");
                    continue;
                }
                // The casts must match the typeName. The output is what LoadSettingsData parses
                // back; for example, Boolean prints "True", which bool.Parse accepts. The text
                // branch escapes CRLF so that a value stays on one line.
                if (setting.typeName == "UInt16")
                    strb.AppendLine(setting.name + "=" + ((UInt16)setting.value).ToString());
                else if (setting.typeName == "Byte")
                    strb.AppendLine(setting.name + "=" + ((byte)setting.value).ToString());
                else if (setting.typeName == "Boolean")
                    strb.AppendLine(setting.name + "=" + ((bool)setting.value).ToString());
                else if (setting.typeName == "UInt32")
                    strb.AppendLine(setting.name + "=" + ((UInt32)setting.value).ToString());
                else if (setting.typeName == "HexString")
                    strb.AppendLine(setting.name + "=" + PropertyGridSetting.HexString((byte[])setting.value));
                else
                    strb.AppendLine(setting.name + "=" + setting.value.ToString().Replace("\r\n", "\\n"));
            }

            // AppendLine ends each line with Environment.NewLine, which the CR/LF split in both
            // loaders accepts.
            return strb.ToString();
        }
        #endregion
    }
}
