using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace MelreLor
{
    /// <summary>
    /// An X21 unit (X21BT, X21TM or X21NG) and the exchange it talks through: its firmware version
    /// and its settings, which its settings panel shows in a property grid; a changed setting waits
    /// as Data_Settings for Apply, which writes the settings back to the unit.
    /// </summary>
    public class X21Device : Device
    {
        private PropertyGrid propertyGrid;

        public X21Device() : base(null, null, null)
        {
        }

        public X21USBExchange Exchange { get; private set; }
        public X21Settings X21Settings { get; private set; }

        /// <summary>
        /// The unit reads the car itself: it has no car ID of its own, and its settings come from
        /// the unit, not from the catalogue.
        /// </summary>
        public override bool CarParser
        {
            get { return true; }
        }

        public bool Version3Plus
        {
            get { return FirmwareVersion >= 0x0300; }
        }

        /// <summary>The model's own settings, beside those of its settings file.</summary>
        protected virtual PropertyGridSetting[] ModelSettings
        {
            get { return new PropertyGridSetting[0]; }
        }

        protected virtual FWVersion GetFirmwareVersion(byte[] firmware)
        {
            return null;
        }

        internal void SetIdentity(DeviceProvider provider, string serial, byte[] guid)
        {
            Provider = provider;
            Serial = serial;
            GUID = guid;
            UniqueID = DeviceInfoProvider.GUIDToString(guid);
        }

        /// <summary>
        /// Reads the unit's firmware version and settings through exchange; false when it does
        /// not answer.
        /// </summary>
        public bool Open(X21USBExchange exchange)
        {
            Exchange = exchange;
            byte[] version = exchange.GetFWVersion();
            string settingsStr;
            byte[] settingsDatabase;
            if (version == null || !exchange.GetSettings(out settingsStr, out settingsDatabase))
                return false;
            FWVersion firmwareVersion = GetFirmwareVersion(version);
            SetData(DataType.Version_Firmware, DataLocation.Device, firmwareVersion);
            SetData(DataType.Version_Bootloader, DataLocation.Device, firmwareVersion?.bootloader);
            X21Settings = new X21Settings();
            X21Settings.AddSettings(LoadSettingsFile());
            X21Settings.AddSettings(ModelSettings);
            X21Settings.SettingsData = settingsStr ?? "";
            SetData(DataType.Data_Settings, DataLocation.Device, settingsStr);
            return true;
        }

        /// <summary>
        /// The settings the model's settings file (SettingsFileName, beside the program) lists,
        /// each as &lt;Setting Name Type Value Category DisplayName Description [Converter]/&gt;
        /// with Type the name of a System type.
        /// </summary>
        private PropertyGridSetting[] LoadSettingsFile()
        {
            return XDocument.Load(Path.Combine(Program.AppPath, SettingsFileName[0])).Root.Elements("Setting").Select(x =>
            {
                System.Type type = System.Type.GetType("System." + (string)x.Attribute("Type"));
                string converter = (string)x.Attribute("Converter");
                return new PropertyGridSetting((string)x.Attribute("Name"), type, Convert.ChangeType((string)x.Attribute("Value"), type, CultureInfo.InvariantCulture),
                    (string)x.Attribute("Description"), (string)x.Attribute("Category"), (string)x.Attribute("DisplayName"), "Device",
                    converter == null ? null : (TypeConverter)Activator.CreateInstance(System.Type.GetType(converter)));
            }).ToArray();
        }

        /// <summary>Writes the settings text to the unit as its settings image.</summary>
        public bool WriteSettings(string settingsStr)
        {
            byte[] image = SettingsModule.Assemble(settingsStr);
            if (!Exchange.SendData(image))
                return false;
            Exchange.CommitUpdate(image);
            return true;
        }

        /// <summary>
        /// The settings read from the unit through its exchange; a unit reached otherwise (a remote
        /// unit) has none to show.
        /// </summary>
        public override void CreateSettingsPanel(Panel panel)
        {
            DestroySettingsPanel();
            if (X21Settings == null)
                return;
            settingsPanel = panel;
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new SettingsView(this) };
            panel.Controls.Add(propertyGrid);
        }

        public override void DestroySettingsPanel()
        {
            if (propertyGrid != null)
            {
                settingsPanel?.Controls.Remove(propertyGrid);
                propertyGrid.Dispose();
                propertyGrid = null;
            }
            base.DestroySettingsPanel();
        }

        /// <summary>
        /// The settings as the property grid shows them: one property per setting, undefined
        /// properties aside, with its category, display name, description and converter.
        /// </summary>
        private class SettingsView : CustomTypeDescriptor
        {
            private readonly X21Device device;

            public SettingsView(X21Device device)
            {
                this.device = device;
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return new PropertyDescriptorCollection(device.X21Settings.Settings.Where(x => x.typeName != "Main.UndefinedSetting")
                    .Select(x => new SettingDescriptor(device, x)).ToArray());
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return GetProperties();
            }
        }

        private class SettingDescriptor : PropertyDescriptor
        {
            private readonly X21Device device;
            private readonly PropertyGridSetting setting;

            public SettingDescriptor(X21Device device, PropertyGridSetting setting)
                : base(setting.name, new Attribute[] { new CategoryAttribute(setting.Category), new DisplayNameAttribute(setting.DisplayName), new DescriptionAttribute(setting.Description) })
            {
                this.device = device;
                this.setting = setting;
            }

            public override Type ComponentType { get { return typeof(SettingsView); } }
            public override bool IsReadOnly { get { return false; } }
            public override Type PropertyType { get { return setting.value?.GetType() ?? typeof(string); } }
            public override TypeConverter Converter { get { return setting.Converter ?? base.Converter; } }
            public override object GetValue(object component) { return setting.value; }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }

            public override void SetValue(object component, object value)
            {
                setting.value = value;
                device.SetData(DataType.Data_Settings, DataLocation.Local, device.X21Settings.GetSettingsData(false));
            }
        }
    }
}
