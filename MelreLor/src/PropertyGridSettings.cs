/*
 * Describes configuration settings for a property grid and converts their values to and from text.
 * PropertyGridSetting holds a setting's grid metadata, its current value and the type name used in
 * the settings text, and offers parsers that turn text into Byte, UInt16, UInt32 and byte[]
 * values. LoadPropertyBase reads one "name = value" line and hands the value to the overridable
 * SetValue. BooleanTypeConverter shows booleans as 1 and 0, and MyEnumConverter maps listed values
 * to labels for a drop-down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;


namespace MelreLor
{
    public class BooleanTypeConverter : BooleanConverter
    {
        /// <summary>
        /// Ignores destType: any bool becomes "1" or "0", anything else null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return null;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is String)
            {
                // Text is tried in order: "true" or "false" in any case give "1" or "0"; otherwise
                // it is read as a number, as hex when the pattern matches, and any nonzero number
                // gives "1". So "TRUE" gives "1", "0x10" gives "1" and "0" gives "0"; text that is
                // none of these fails in UInt32.Parse.
                return ((String)value).ToUpper() == "TRUE" ? "1" : ((String)value).ToUpper() == "FALSE" ? "0" : (System.Text.RegularExpressions.Regex.IsMatch((String)value, @"0[xX][0-9a-fA-F]+") ? Utils.X2UInt32((String)value) : UInt32.Parse((String)value)) != 0 ? "1" : "0";
            }
            return null;
        }
    }
    public class UInt16TypeConverter : UInt16Converter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A UInt16 becomes its decimal text; every other input, strings included, becomes
            // empty text.
            if (value is UInt16)
            {
                return value.ToString();
            }
            return "";
        }
    }
    public class PropertyGridSetting
    {
        protected String category;
        protected String displayName;
        protected String description;
        public String name;
        public bool PrivateData { get; private set; }
        public bool IsPublic { get { return !PrivateData; } }
        /// <summary>
        /// The value and the name of its type as the settings text holds it: "Byte", "UInt16",
        /// "UInt32", "Boolean", "HexString" (a byte[]), "String" or "Main.UndefinedSetting".
        /// </summary>
        public object value;
        public string typeName;
        public Dictionary<string, string> undefinedProperties;
        protected Type type;
        protected TypeConverter converter;
        protected bool initialized;
        public PropertyGridSetting(String category, String displayName, String description, String name, Type type, TypeConverter converter, bool privateData = false)
        {
            this.category = category;
            this.displayName = displayName;
            this.description = description;
            this.name = name;
            this.type = type;
            this.converter = converter;
            initialized = false;
            PrivateData = privateData;
        }
        /// <summary>
        /// A setting of the unit with its default value; type is what the grid offers for it.
        /// </summary>
        public PropertyGridSetting(String name, Type type, object value, String description, String category, String displayName, String source,
            TypeConverter converter = null, int width = 0, int offset = 0)
            : this(category, displayName, description, name, type, converter)
        {
            this.value = value;
            // value must not be null, since GetType is called on it; a UInt16 default, for
            // instance, gives "UInt16".
            typeName = value is byte[] ? "HexString" : value.GetType().Name;
        }
        public static UInt16 ParseUInt16(String value)
        {
            // The cast keeps only the low bits in the default unchecked context: "70000" gives
            // 4464 here, and "300" gives 44 in ParseByte.
            return (UInt16)ParseUInt32(value);
        }
        public static byte ParseByte(String value)
        {
            return (byte)ParseUInt32(value);
        }
        /// <summary>Decimal, or hex after "0x".</summary>
        public static UInt32 ParseUInt32(String value)
        {
            // Without the prefix UInt32.Parse applies, so "1F" or "-1" throw.
            return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Utils.X2UInt32(value) : UInt32.Parse(value);
        }
        /// <summary>Hex digits as bytes; empty text is null.</summary>
        public static byte[] ParseHexString(String value)
        {
            return value == "" ? null : Utils.StringToByteArray(value);
        }
        public static String HexString(byte[] value)
        {
            return value == null ? "" : Utils.ByteArrayToString(value, false);
        }
        protected bool LoadPropertyBase(String propertyStr, out String valueStr)
        {
            valueStr = "";
            // An empty line counts as loaded and calls no SetValue.
            if (propertyStr == "") return true;
            // Splitting on every '=' means a value that itself contains '=' yields more than two
            // parts and the line is rejected.
            String[] pair = propertyStr.Split(new char[] { '=' });
            if (pair.Length != 2) return false;
            if (pair[0].Trim() != name) return false;
            // For example "Timeout = 30" matches a setting named "Timeout" and passes "30" on.
            valueStr = pair[1].Trim();
            try
            {
                SetValue(valueStr);
                return true;
            }
            catch
            {
                // A value SetValue throws on is reported, yet the method still returns true, so
                // the caller carries on.
                MessageBox.Show("Invalid property " + name + "! Default value will be set instead.", "NORSAVIA Configurator");
            }
            return true;
        }
        public String Category { get { return category; } }
        public String DisplayName { get { return displayName; } }
        public String Description { get { return description; } }
        public String Name { get { return name; } }
        public Type Type { get { return type; } }
        public TypeConverter Converter { get { return converter; } }

        /// <summary>
        /// The base versions of LoadProperty, GetProperty and SetValue do nothing and report
        /// success or null.
        /// </summary>
        public virtual bool LoadProperty(String propertyStr)
        {
            return true;
        }
        public virtual String GetProperty()
        {
            return null;
        }
        public virtual bool SetValue(String value)
        {
            return true;
        }
        public virtual Object ValueObj
        {
            get
            {
                // Each case converts a fixed value of the named type with the converter; any type
                // other than these three throws InvalidCastException.
                switch (type.Name)
                {
                    case "Boolean":
                        return converter.ConvertTo(true, type);
                    case "String":
                        return converter.ConvertTo("false", type);
                    case "UInt16":
                        return converter.ConvertTo((UInt16)0, type);
                    default:
                        throw new InvalidCastException();
                }
            }
            set
            {
            }
        }
        public bool Visible { get; set; }
    }

    public class PropertyGridStringSetting : PropertyGridSetting
    {
        /// <summary>
        /// Only the type is set; category, names, description and converter stay null.
        /// </summary>
        public PropertyGridStringSetting() : base(null, null, null, null, typeof(String), null)
        {
        }
    }

    public class PropertyGridHexStringSetting : PropertyGridStringSetting
    {
    }

    /// <summary>
    /// Offers the listed values of a setting under their labels: the constructor takes value,
    /// label pairs, e.g. (0, "Disable", 1, "Enable"). Text that is no label is read as a number.
    /// </summary>
    public class MyEnumConverter<T> : TypeConverter
    {
        public class EnableDisablePair
        {
        }
        public class EnableBasedPair
        {
        }

        private readonly Dictionary<T, String> labels = new Dictionary<T, String>();

        public MyEnumConverter(params object[] pairs)
        {
            // Pairs are read two at a time; a trailing unpaired element is ignored, and a repeated
            // value keeps the last label given for it.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                labels[(T)Convert.ChangeType(pairs[i], typeof(T))] = (String)pairs[i + 1];
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive, so the grid offers only the listed values.
            return true;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The values themselves are returned; ConvertTo turns each into its label for display.
            return new StandardValuesCollection(labels.Keys.ToArray());
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String) || base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            String label;
            // A value with no label, or any target other than String, falls to the base
            // conversion.
            return destType == typeof(String) && value is T && labels.TryGetValue((T)value, out label) ? label : base.ConvertTo(context, culture, value, destType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Labels match exactly and case-sensitively; when none matches, FirstOrDefault yields
            // a pair with a null label and the text is converted to T, so "7" gives 7.
            KeyValuePair<T, String> pair = labels.FirstOrDefault(x => x.Value == (String)value);
            return pair.Value != null ? pair.Key : Convert.ChangeType(value, typeof(T));
        }
    }
}
