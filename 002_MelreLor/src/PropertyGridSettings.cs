using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace MelreLor
{
    /// <summary>
    /// Shows booleans as "1" or "0". Any non-bool value converts to null, whatever destType is.
    /// </summary>
    public class BooleanTypeConverter : BooleanConverter
    {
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
                // "true" and "false" in any case map directly. Otherwise the text is parsed as hex
                // or decimal and nonzero gives "1". Examples: "0x10" gives "1", "0" gives "0".
                // Non-numeric decimal text throws.
                return ((String)value).ToUpper() == "TRUE" ? "1" : ((String)value).ToUpper() == "FALSE" ? "0" : (System.Text.RegularExpressions.Regex.IsMatch((String)value, @"0[xX][0-9a-fA-F]+") ? Utils.X2UInt32((String)value) : UInt32.Parse((String)value)) != 0 ? "1" : "0";
            }
            return null;
        }
    }
    /// <summary>
    /// Turns a UInt16 into its string and anything else, including strings, into "".
    /// </summary>
    public class UInt16TypeConverter : UInt16Converter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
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
        protected String name;
        public bool PrivateData { get; private set; }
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
        /// Parses "name = value", e.g. "Port = 5" gives "5". Empty input succeeds with an empty
        /// value. Returns false unless there is exactly one '=' and the name matches. If SetValue
        /// throws, a message is shown and true is still returned.
        /// </summary>
        protected bool LoadPropertyBase(String propertyStr, out String valueStr)
        {
            valueStr = "";
            if (propertyStr == "") return true;
            String[] tmp = propertyStr.Split(new char[] { '=' });
            if (tmp.Length != 2) return false;
            if (tmp[0].Trim() != name) return false;
            valueStr = tmp[1].Trim();
            try
            {
                SetValue(valueStr);
                return true;
            }
            catch
            {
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
        /// <summary>
        /// The base getter converts a fixed sample per type name and throws for any other type. The
        /// setter ignores its value.
        /// </summary>
        public virtual Object ValueObj
        {
            get
            {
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

    public class PropertyGridHexStringSetting : PropertyGridStringSetting
    {
    }
}
