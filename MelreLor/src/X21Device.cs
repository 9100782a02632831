using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Ionic.Zip;
using MelreLor.Panels;

namespace MelreLor
{
    /// <summary>
    /// An X21 unit (X21BT, X21TM or X21NG) and the exchange it talks through: its firmware version
    /// and its settings, which its settings panel shows in a property grid; a changed setting waits
    /// as Data_Settings for Apply, which writes the settings back to the unit. Its service panels
    /// read its state, log and status and send it commands through the same exchange.
    /// </summary>
    public class X21Device : Device, DevicesCommon.IModuleControlProvider, DevicesCommon.IDevicePauseable
    {
        private PropertyGrid propertyGrid;

        public X21Device() : base(null, null, null)
        {
        }

        public X21USBExchange Exchange { get; private set; }
        public X21Settings X21Settings { get; private set; }
        /// <summary>The provider the unit is on: Provider.</summary>
        public DeviceProvider DataProvider { get { return Provider; } }

        /// <summary>
        /// The module control's data (ModuleControl fields), each an Int32: its command (a
        /// ControlCommands number) and its outputs (a bit each).
        /// </summary>
        public DevicesCommon.ModuleControl ModuleControl { get; } = new DevicesCommon.ModuleControl("Command", "Outputs");
        /// <summary>The CAN log: what the unit reported of the car's bus (CAN speed search, CAN test).</summary>
        public LogListener LogListener { get; } = new LogListener();
        public LogListener LogListenerUart { get { return Exchange.LogListenerUart; } }
        /// <summary>A unit has no I2C log of its own.</summary>
        public LogListener LogListenerI2c { get; private set; }
        /// <summary>The text of the value or status the unit reported last; null for a removed value.</summary>
        public string FormatValue { get; private set; }
        public DataSource DataSource { get; set; }
        /// <summary>Where the test call goes from; none means the GSM modem.</summary>
        public ESource TestSource { get; set; }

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
            return Exchange.SendData(image) && Exchange.CommitUpdate(image);
        }

        /// <summary>
        /// The unit's state: its answer to a status request, a "name=value" line for each value;
        /// null when it does not answer.
        /// </summary>
        private Dictionary<string, string> ReadStatus()
        {
            byte[] status = Exchange.GetStatus();
            return status == null ? null : Encoding.UTF8.GetString(status).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x[1]);
        }

        /// <summary>
        /// Reads the unit's state and announces each runtime value in it (the unit reports its
        /// clock with them); dataType's value is removed when the unit has none.
        /// </summary>
        public void ReadValue(DataType dataType)
        {
            Dictionary<string, string> status = ReadStatus();
            if (status == null)
                return;
            foreach (KeyValuePair<string, string> value in status)
            {
                DataType type;
                if (Enum.TryParse(value.Key, out type))
                {
                    FormatValue = value.Value;
                    SetData(type, DataLocation.Runtime, value.Value);
                }
            }
            if (!status.ContainsKey(dataType.ToString()))
            {
                FormatValue = null;
                RemoveData(dataType);
            }
        }

        /// <summary>Seconds a runtime value stays current; a GSM modem test takes up to 10.</summary>
        public int RefreshTime(DataType dataType)
        {
            return dataType == DataType.GSMModemTest ? 10 : 2;
        }

        /// <summary>The value the unit reports under name (and code, when the state has one).</summary>
        public string GetValue(Source? source, string code, string operand, string name, Codeset codeset)
        {
            return ReadStatus()[name + code];
        }

        public ConnectionQualitySource GSMConnectionQuality
        {
            get { return (ConnectionQualitySource)ReadStatus()["GSMConnectionQuality"].ToInt32(); }
        }

        /// <summary>The unit's answer to a status request of type (a Status.StatusType); its text becomes FormatValue.</summary>
        public byte[] GetStatus(byte type)
        {
            byte[] status = Exchange.GetStatusEx(new[] { type });
            FormatValue = status != null && status.Length > 2 ? Encoding.UTF8.GetString(status, 2, status.Length - 2) : null;
            return status;
        }

        /// <summary>Keeps the state of the device's data as its Status.</summary>
        public void UpdateState(State state)
        {
            SetData(DataType.Data_Status, DataLocation.Local, state.ToString());
        }

        /// <summary>
        /// The control data of a status request: the status type shown (key 0), then each module
        /// control field that has a value (key 1 on).
        /// </summary>
        public SortedDictionary<byte, byte[]> CreateStatusRequest(byte activeStatus)
        {
            SortedDictionary<byte, byte[]> request = new SortedDictionary<byte, byte[]> { { 0, new[] { activeStatus } } };
            for (int i = 0; i < ModuleControl.Count; i++)
                if (ModuleControl[i].Value is byte[])
                    request[(byte)(i + 1)] = (byte[])ModuleControl[i].Value;
            return request;
        }

        /// <summary>
        /// The request that ends the module control: each field's entry (key, UInt16 length 4)
        /// with Int32 0, no command and the outputs off.
        /// </summary>
        public byte[] CreateCancelStatusRequest()
        {
            return ModuleControl.SelectMany((x, i) => new byte[] { (byte)(i + 1), 4, 0, 0, 0, 0, 0 }).ToArray();
        }

        /// <summary>Sends the unit a command of its own (StatusView, GsmModemTest, GpsReset, ...) as text; its answer.</summary>
        public string WriteInternalCommand(string command)
        {
            byte[] answer = Exchange.Exchange(X21USBExchange.MessageType.MSG_TYPE_TEXT, Encoding.ASCII.GetBytes(command), 0, 5);
            return answer == null ? null : Encoding.UTF8.GetString(answer);
        }

        /// <summary>Writes the unit's log, as log.txt, to the zip file fileName.</summary>
        public bool ExportLog(string fileName)
        {
            byte[] log = Exchange.GetLog();
            if (log == null)
                return false;
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("log.txt", log);
                zip.Save(fileName);
            }
            return true;
        }

        /// <summary>Empties the unit's log and the CAN log.</summary>
        public void ClearLog()
        {
            WriteInternalCommand("ClearLog");
            LogListener.Clear();
        }

        /// <summary>Drops what the unit sent and no exchange took, so that it is not taken for an answer.</summary>
        public void ResetUploadDataCache()
        {
            Exchange.GetUnprocessedData();
        }

        public DeviceTask CreateRebootTask(DeviceTask.Callback callback)
        {
            return new DeviceTask(this, DataType.None, DeviceTask.Type.Reboot, DeviceTask.Trigger.Immidiatelly, 0, "Reboot", null, new byte[0],
                DataLocation.Undefined, null, 20000) { FinishCallback = callback };
        }

        /// <summary>A restarted unit's data is to be read again.</summary>
        public void RebootTaskCallback(DeviceTask task)
        {
            UpdateState(State.NoData);
        }

        /// <summary>
        /// Reads the unit's settings of that name (e.g. "DefaultSettings") into the settings, where
        /// they wait for Apply as changed settings.
        /// </summary>
        public bool ReadDevice(string settingsName)
        {
            byte[] answer = Exchange.Exchange(X21USBExchange.MessageType.MSG_TYPE_REQUEST_SETTINGS, Encoding.ASCII.GetBytes(settingsName), 0, 5);
            if (answer == null)
                return false;
            SettingsModule module = new SettingsModule();
            module.Parse(answer.Skip(8).ToArray());
            X21Settings.SettingsData = module.ToString();
            SetData(DataType.Data_Settings, DataLocation.Local, X21Settings.GetSettingsData(false));
            propertyGrid?.Refresh();
            return true;
        }

        /// <summary>Has the unit make a test call from source (to its service number when number is null).</summary>
        public string Call(Source? source, string number)
        {
            return WriteInternalCommand("TestCall " + source + " " + number);
        }

        /// <summary>A unit in diagnostic mode is paused.</summary>
        Common.Connection DevicesCommon.IDevicePauseable.State
        {
            get { return ReadStatus()?["DiagnosticMode"] == "1" ? Common.Connection.Paused : Common.Connection.Connected; }
        }

        public void UnPause()
        {
            if (((DevicesCommon.IDevicePauseable)this).State == Common.Connection.Paused)
                Exchange.ExitFromDiagnosticMode();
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

    /// <summary>
    /// The unit's answer to a status request of one type (X21Device.GetStatus): the status type
    /// the unit shows (its active status), whether the status is active (a GSM modem test: it has
    /// its result), then its text.
    /// </summary>
    public class Status
    {
        public enum StatusType { ControlRecording, ActualCondition, GsmModemTest }

        private readonly byte[] data;

        public Status(byte[] data)
        {
            this.data = data != null && data.Length >= 2 ? data : new byte[2];
        }

        public bool Active
        {
            get { return data[1] != 0; }
        }

        public byte GetActiveStatus()
        {
            return data[0];
        }
    }

    /// <summary>Where a unit's states come from: the unit's own data, or an external device's (the short state only).</summary>
    public enum DataSource { Internal, External }

    /// <summary>What rates the unit's GSM connection quality.</summary>
    public enum ConnectionQualitySource
    {
        [Description("Модем")] Modem,
        [Description("Сервер")] Server,
    }

    /// <summary>A unit's diagnostic data; the service page keeps a field of it and reads none.</summary>
    public class X21Diagnostic
    {
    }

    namespace DevicesCommon
    {
        public interface IModuleControlProvider
        {
            ModuleControl ModuleControl { get; }
        }

        public interface IDevicePauseable
        {
            Common.Connection State { get; }
        }

        /// <summary>A device's module control data: fields by name, in a fixed order.</summary>
        public class ModuleControl : List<ModuleControl.Field>
        {
            public class Field
            {
                public string Name;
                public object Value;
            }

            public ModuleControl(params string[] names)
            {
                AddRange(names.Select(x => new Field { Name = x }));
            }

            public Field this[string name]
            {
                get { return Find(x => x.Name == name); }
            }
        }
    }

    namespace Common
    {
        public enum Connection { Connected, Paused }
    }
}
