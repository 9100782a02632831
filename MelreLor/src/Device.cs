using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    public class Device
    {
        public enum DeviceType
        {
            ALL_DEVICES,
            ESM,
            X21BT,
            X21NG,
            X21TM,

            X21BTWarrior = X21BT,
        }
        public enum Priority
        {
            High,
            Low,
        }
        public enum DataLocation
        {
            Undefined,
            Local,
            Device,
            System,
            Viwer_CANAnalyzer,
            External,

            Runtime = Device,
        }
        /// <summary>The state of a device's data (UpdateState), kept as its Status.</summary>
        public enum State
        {
            NoData,
            DataOk,
        }
        public enum DataType
        {
            None = 0,

            ID_ObjectName,
            ID_DisplayName,
            ID_IMSI,
            ID_DeviceType,
            ID_UpdateIndex,
            ID_SettingsType,
            ID_IMEI,

            Version_Bootloader,
            Version_Firmware,
            Version_RescueFirmware,
            Version_Wave,
            Version_GSM,
            Version_Exchange,

            Data_ConnectionQuality,
            Data_Settings,
            Data_Licenses,
            Data_BootCount,
            Data_ResetPerpose,

            Data_LearnState,

            Data_Log,
            Data_PowerOn_Timestamp,
            Data_Boot_Timestamp,
            Data_Status,
            Data_CoreStatus,

            Data_UTC_Timestamp_Offset,
            Data_Server_License,
            Data_SecState,

            Data_PositionInfo,

            FW_Firmware,
            FW_RescueFirmware,
            FW_Wave,
            FW_GSM,
            FW_RescueGSM,

            Mark_SettingsCorrupted,

            // Names used elsewhere. Each alias stands for the datum above of the same
            // meaning; aliases come last so the new members keep counting on from the ones above.
            UID,
            Battery,
            SoftwareVersion,
            PowerSupplyVoltage,
            BackupBatteryCharge,
            PartLifeStatus,
            ScanCounters,
            InterfaceStatus,
            Clock,
            GSMModemTest,

            ANY = None,
            Name = ID_DisplayName,
            Firmware = Version_Firmware,
            Bootloader = Version_Bootloader,
            Settings = Data_Settings,
            State = Data_Status,
        };
        public enum ResetPerpose
        {
            UNKNOWN,
            WDT,
            POR,
            SW,
            HW,
            ANOTHER,
        }
        public enum SecState
        {
            ERR,
            V0,
            V1,
            V2,
            UNDEFINED,
        }
        public enum UtilityType
        {
            ReadSettings,
            WriteSettings,
            SetDefaultSettings,
            AdditionalSettings,
            Licensing,
            ClearImmoSettings,
            TestCall,
        }

        public delegate void _OnUpdateData(Device device, DataType dataType, DataLocation dataLocation, object value, bool remove);
        public delegate void _OnUpdateSettingValue(Param param, Option selectedOption);

        protected DeviceSettings deviceSettings;
        protected Dictionary<DataType, object> localDataObjects;

        protected List<DeviceTask> tasks;
        protected object tasksLocker;

        public DeviceProvider Provider { get; private set; }
        public string ObjectID { get; private set; }
        public string Serial { get; private set; }
        public byte[] GUID { get; private set; }
        public string UniqueID { get; private set; }
        public DateTime LastExchangeTimestamp { get; private set; }
        public bool Connected { get; private set; }

        public object Tag { get; set; }
        public PropertyTable Properties { get; private set; }

        /// <summary>
        /// The status text kept as Data_Status; null while the device holds none.
        /// </summary>
        public string Status
        {
            get { object value; return localDataObjects.TryGetValue(DataType.Data_Status, out value) ? value as string : null; }
        }

        /// <summary>
        /// The device's properties by the names a phone reports them under. A name for a datum the
        /// device already holds reads and writes that datum; other names are kept here. A missing
        /// name reads as null.
        /// </summary>
        public class PropertyTable
        {
            static readonly Dictionary<string, DataType> dataTypes = new Dictionary<string, DataType>
            {
                { "ESN", DataType.ID_IMEI },
                { "MSISDN", DataType.ID_IMSI },
            };
            readonly Device device;
            readonly Dictionary<string, object> others = new Dictionary<string, object>();

            public PropertyTable(Device device)
            {
                this.device = device;
            }

            public bool ContainsKey(string key)
            {
                DataType dataType;
                if (key == "Serial Number")
                    return device.Serial != null;
                return dataTypes.TryGetValue(key, out dataType) ? device.localDataObjects.ContainsKey(dataType) : others.ContainsKey(key);
            }

            public object this[string key]
            {
                get
                {
                    DataType dataType;
                    object value;
                    if (key == "Serial Number")
                        return device.Serial;
                    if (dataTypes.TryGetValue(key, out dataType))
                        return device.localDataObjects.TryGetValue(dataType, out value) ? value : null;
                    return others.TryGetValue(key, out value) ? value : null;
                }
                set
                {
                    DataType dataType;
                    if (key == "Serial Number")
                        device.Serial = (string)value;
                    else if (dataTypes.TryGetValue(key, out dataType))
                        device.SetData(dataType, DataLocation.Local, value);
                    else
                        others[key] = value;
                }
            }
        }

        public event _OnUpdateData OnUpdateData;
        public event _OnUpdateSettingValue OnUpdateSettingValue;

        protected Panel settingsPanel;
        protected ParametersPanel parametersPanel;

        public Device(DeviceProvider provider, string serial, byte[] guid)
        {
            this.Provider = provider;
            this.Serial = serial;
            this.GUID = guid;
            this.UniqueID = DeviceInfoProvider.GUIDToString(guid);
            this.Connected = false;
            this.ObjectID = null;
            this.LastExchangeTimestamp = DeviceInfoProvider.EmptyTimestamp;
            this.localDataObjects = new Dictionary<DataType, object>();
            this.tasksLocker = new object();
            this.Properties = new PropertyTable(this);
        }

        /// <summary>The identity of a device made before it was read from the device.</summary>
        internal void SetIdentity(DeviceProvider provider, string serial, byte[] guid)
        {
            Provider = provider;
            Serial = serial;
            GUID = guid;
            UniqueID = DeviceInfoProvider.GUIDToString(guid);
        }

        public virtual DeviceType Type
        {
            get { return DeviceType.ALL_DEVICES; }
        }
        public virtual void MarkDeviceAsConnected(string objectID)
        {
            // объект найден, больше не разыскивается
            this.ObjectID = objectID;
            // Connected is set before SetData so that update handlers already see ToString
            // returning ObjectID.
            this.Connected = true;

            SetData(DataType.ID_ObjectName, DataLocation.Local, objectID);
        }
        public virtual void MarkDeviceAsDisconnected()
        {
            this.Connected = false;
        }

        public DataType[] DataTypes
        {
            get { return localDataObjects.Keys.ToArray(); }
        }

        /// <summary>
        /// A processor returning false drops the value: nothing is stored and no event fires.
        /// Clearing dataUpdated stores the value silently. Undefined and Viwer_CANAnalyzer bypass
        /// all processors.
        /// </summary>
        public void SetData(DataType dataType, DataLocation dataLocation, object value)
        {
            bool dataUpdated = true;

            switch (dataLocation)
            {
                case DataLocation.Local:
                    if (!SetLocalDataProcessor(dataType, value, ref dataUpdated))
                        return;
                    break;
                case DataLocation.Device:
                    if (!SetDeviceDataProcessor(dataType, value, ref dataUpdated))
                        return;
                    break;
                case DataLocation.System:
                    if (!SetSystemDataProcessor(dataType, value, ref dataUpdated))
                        return;
                    break;
            }

            localDataObjects[dataType] = value;
            if (OnUpdateData != null && dataUpdated)
                OnUpdateData(this, dataType, dataLocation, value, false);
        }
        public void FireOnUpdateData()
        {
            // None is the signal that no single item changed and listeners should refresh
            // everything. DiscardDataChanges and UpdateLastExchangeTimestamp use it too.
            if (OnUpdateData != null)
                OnUpdateData(this, DataType.None, DataLocation.Undefined, null, false);
        }
        public object GetData(DataType dataType)
        {
            // Throws KeyNotFoundException for a type that was never stored; DataTypes lists the
            // stored ones.
            return localDataObjects[dataType];
        }
        /// <summary>
        /// A subclass processor answers first; only a null result falls back to the stored value,
        /// which throws KeyNotFoundException if never set.
        /// </summary>
        public object GetData(DataType dataType, out bool dataChanged)
        {
            object data = GetLocalDataProcessor(dataType, out dataChanged);
            if (data != null)
                return data;

            return localDataObjects[dataType];
        }
        public void RemoveData(DataType dataType)
        {
            object value;
            if (localDataObjects.TryGetValue(dataType, out value) && localDataObjects.Remove(dataType) && OnUpdateData != null)
                OnUpdateData(this, dataType, DataLocation.Undefined, value, true);
        }
        public virtual void DiscardDataChanges(DataType dataType)
        {
            if (OnUpdateData != null)
                OnUpdateData(this, DataType.None, DataLocation.Undefined, null, false);
        }
        public virtual void CheckDeviceData()
        {
        }

        public void UpdateDeviceData(Device device)
        {
            // This shares the other device's dictionary rather than copying it, so later SetData
            // calls on either device change both. No update event is raised.
            this.localDataObjects = device.localDataObjects;
        }
        public void UpdateLastExchangeTimestamp()
        {
            this.LastExchangeTimestamp = DateTime.Now;
            if (OnUpdateData != null)
                OnUpdateData(this, Device.DataType.None, DataLocation.Undefined, null, false);
        }
        /// <summary>
        /// Until the first UpdateLastExchangeTimestamp this is measured from
        /// DeviceInfoProvider.EmptyTimestamp.
        /// </summary>
        public TimeSpan TimeFromLastExchange
        {
            get
            {
                return DateTime.Now - LastExchangeTimestamp;
            }
        }

        public override string ToString()
        {
            // After a disconnect ObjectID is kept, but Serial is shown again.
            if (Connected)
                return ObjectID;
            return Serial;
        }
        public string DeviceName
        {
            get { return ToString(); }
        }

        public virtual DataType[] UpdatableDataTypes
        {
            get
            {
                // Identity, display and firmware image types, server licence, SecState and the
                // corrupted-settings mark are not in this list.
                return new DataType[]
                {
                    DataType.Data_ConnectionQuality, DataType.Data_Settings, DataType.Data_Licenses,
                    DataType.Data_BootCount, DataType.Data_ResetPerpose, DataType.Data_LearnState,
                    DataType.Data_Log, DataType.Data_PowerOn_Timestamp, DataType.Data_Boot_Timestamp, DataType.Data_UTC_Timestamp_Offset, 
                    DataType.Data_Status, DataType.Data_CoreStatus, DataType.Data_PositionInfo,
                    DataType.Version_Bootloader, DataType.Version_Firmware, DataType.Version_RescueFirmware,
                    DataType.Version_Exchange, DataType.Version_GSM, DataType.Version_Wave,
                    DataType.ID_IMEI, DataType.ID_IMSI, DataType.ID_SettingsType
                };
            }
        }
        public virtual Device.DataType DetermineDataType(object value)
        {
            return DataType.None;
        }

        protected virtual bool SetLocalDataProcessor(DataType dataType, object value, ref bool dataUpdated)
        {
            return true;
        }
        protected virtual bool SetDeviceDataProcessor(DataType dataType, object value, ref bool dataUpdated)
        {
            return true;
        }
        protected virtual bool SetSystemDataProcessor(DataType dataType, object value, ref bool dataUpdated)
        {
            return true;
        }
        protected virtual object GetLocalDataProcessor(DataType dataType, out bool dataChanged)
        {
            dataChanged = false;
            return null;
        }

        public virtual bool RefreshDeviceInfo { get; set; }

        /// <summary>
        /// Puts a ParametersPanel for this device's parameters (the DeviceSettings that Settings
        /// built for it) into panel. The values it shows are read from the device, and a value
        /// chosen in it is written to the device, through Settings.
        /// </summary>
        public virtual void CreateSettingsPanel(Panel panel)
        {
            DestroySettingsPanel();
            settingsPanel = panel;
            parametersPanel = new ParametersPanel { Dock = DockStyle.Fill, NameHeight = 20, SeparatorHeight = 2, SeparatorWidth = 1 };
            parametersPanel.OnGetValue += delegate (EventArgs e, Param param) { string errMsg; ReadSettingValue(param, out errMsg); };
            parametersPanel.OnQueryValue += delegate (EventArgs e, Param param, uint value, out string errMsg) { ReadSettingValue(param, out errMsg); };
            parametersPanel.OnUpdateValue += delegate (EventArgs e, Param param) { WriteSettingValue(param); };
            panel.Controls.Add(parametersPanel);
            LoadSettingsPanel();
        }
        public virtual void CreateServicePanel(DeviceService service)
        {
        }
        public virtual void DestroySettingsPanel()
        {
            if (parametersPanel != null)
            {
                settingsPanel?.Controls.Remove(parametersPanel);
                parametersPanel.Dispose();
                parametersPanel = null;
            }
            settingsPanel = null;
        }
        /// <summary>Shows the parameters Settings holds for this device now, as they stand in the device.</summary>
        public virtual void LoadSettingsPanel()
        {
            if (parametersPanel == null || deviceSettings == null || deviceSettings.Parameters == null)
                return;
            foreach (Param param in deviceSettings.Parameters.ParamList)
                param.Visible = deviceSettings.Settings.IsParameterVisible(this, param, Settings.ParamVisibleType.InSettingsPanel);
            parametersPanel.Parameters = deviceSettings.Parameters;
            parametersPanel.ShowParametersPanel(false, 0, 150, true);
        }
        /// <summary>Reads every shown value from the device again.</summary>
        public virtual void RefreshSettingsPanel()
        {
            if (parametersPanel == null || parametersPanel.Parameters == null)
                return;
            foreach (Param param in parametersPanel.Parameters.Param)
            {
                string errMsg;
                if (param.Visible && ReadSettingValue(param, out errMsg))
                    parametersPanel.SetParameterValue(param, param.Option, true);
            }
        }
        /// <summary>Loads the panel again when Settings has built other parameters for the device.</summary>
        public virtual void CheckSettingsPanel()
        {
            if (parametersPanel != null && deviceSettings != null && parametersPanel.Parameters != deviceSettings.Parameters)
                LoadSettingsPanel();
        }
        /// <summary>The param's option as the device holds it; false (and why) when it holds none of them.</summary>
        private bool ReadSettingValue(Param param, out string errMsg)
        {
            uint value;
            Option option = GetOption(param, false, out value);
            if (option != null)
                param.Option = option;
            errMsg = option != null ? null : $"'{param.Name}': 0x{value:X}";
            return option != null;
        }
        /// <summary>
        /// Writes the param's current option to the device (a number chosen in the panel stands
        /// for the option of that value), then shows what the device holds.
        /// </summary>
        private void WriteSettingValue(Param param)
        {
            uint value = param.Option.OptionValueMap[param.Option.Value];
            Option option = param.ComboboxOptions?.FirstOrDefault(x => x.Value == value);
            if (option != null)
                SetOption(param, option);
            string errMsg;
            if (ReadSettingValue(param, out errMsg))
                parametersPanel.SetParameterValue(param, param.Option, true);
        }
        public virtual void LoadSettingList()
        {
        }
        /// <summary>
        /// In this class the setting itself is not changed; only the event is raised, and only when
        /// not suppressed.
        /// </summary>
        public virtual void SetSettingValue(Param param, Option opt, bool noFireOnUpdateValue)
        {
            if (OnUpdateSettingValue != null && !noFireOnUpdateValue)
                OnUpdateSettingValue(param, opt);
        }
        /// <summary>
        /// Raises the event without checking any suppress flag, unlike SetSettingValue.
        /// </summary>
        protected void Fire_OnUpdateSettingValue(Param param, Option selectedOption)
        {
            if (OnUpdateSettingValue != null)
                OnUpdateSettingValue(param, selectedOption);
        }
        public virtual Option GetSettingValue(Param param)
        {
            return param.selectedOption;
        }

        public virtual string[] SettingsFileName
        {
            get { return null; }
        }

        /// <summary>
        /// Null means the device type offers no utilities.
        /// </summary>
        public virtual UtilityType[] UtilityTypes
        {
            get { return null; }
        }

        /// <summary>
        /// The default reports success with no output data.
        /// </summary>
        public virtual bool ExecuteUtility(UtilityType type, object inData, out object outData)
        {
            outData = null;
            return true;
        }

        public delegate void _OnTask(DeviceTask task);
        public event _OnTask OnAddTask;
        public event _OnTask OnRemoveTask;

        public virtual int GetTaskPriority(DataType dataType, DeviceTask.Type taskType)
        {
            return 0;
        }
        public virtual DeviceTask AddTask(DataType dataType, DeviceTask.Type taskType, DeviceTask.Trigger taskTrigger, int priority,
            string description, string requestString, object inData, DataLocation updateLocationAtSucceeded, object options, uint timeout, bool removeTheSameTasks)
        {
            DeviceTask task = new DeviceTask(this, dataType, taskType, taskTrigger, priority, description, requestString, inData, updateLocationAtSucceeded, options, timeout);
            AddTask(task, removeTheSameTasks);
            return task;
        }
        /// <summary>
        /// Only matching tasks that are neither completed nor already deleted are affected. They
        /// are flagged for cancellation rather than removed, and the new task is queued in either
        /// case.
        /// </summary>
        public virtual void AddTask(DeviceTask task, bool removeTheSameTasks)
        {
            // The snapshot is taken through Tasks, which also creates the list if needed, so the
            // list exists before the lock below adds to it.
            DeviceTask[] tasks = Tasks;

            for (int i = 0; i < tasks.Length; i++)
            {
                if (tasks[i].GetAppField(DeviceTask.DeviceTaskAppField.System_WasDeleted) != null)
                    continue; // задача удалена, пропустим её

                if (tasks[i].ProfileKey == task.ProfileKey && tasks[i].TaskStatus != DeviceTask.Status.Completed && removeTheSameTasks)
                {
                    tasks[i].SetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess, true);
                    continue;
                }
            }

            lock (tasksLocker)
            {
                this.tasks.Add(task);
            }

            if (OnAddTask != null)
                OnAddTask(task);
        }
        public virtual TaskList Tasks
        {
            get
            {
                lock (tasksLocker)
                {
                    if (this.tasks == null)
                        this.tasks = new List<DeviceTask>();
                    return new TaskList(tasks.ToArray());
                }
            }
        }
        /// <summary>
        /// A snapshot of the task queue. A task is also found by its name, its Description.
        /// </summary>
        public class TaskList : System.Collections.ObjectModel.ReadOnlyCollection<DeviceTask>
        {
            public TaskList(DeviceTask[] tasks) : base(tasks) { }
            public int Length { get { return Count; } }
            public IEnumerable<string> Keys { get { return this.Select(x => x.Description); } }
            public DeviceTask this[string name] { get { return this.First(x => x.Description == name); } }
            public static implicit operator DeviceTask[](TaskList list) { return list.ToArray(); }
        }
        public virtual void RemoveTask(DeviceTask task)
        {
            lock (tasksLocker)
            {
                this.tasks?.Remove(task);
            }

            // Flagging after removal lets callers holding an earlier snapshot, such as the AddTask
            // loop, recognise and skip this task.
            task.SetAppField(DeviceTask.DeviceTaskAppField.System_WasDeleted, true);
            if (OnRemoveTask != null)
                OnRemoveTask(task);
        }

        /// <summary>
        /// Iterates a snapshot, so removing inside the loop is fine. Tasks marked IsFixedInDevice
        /// always stay.
        /// </summary>
        public virtual void ClearFreeTasks()
        {
            DeviceTask[] tasks = Tasks;
            for (int i = 0; i < tasks.Length; i++)
            {
                if (!tasks[i].IsFixedInDevice)
                    RemoveTask(tasks[i]);
            }
        }

        /// <summary>
        /// This class applies no filtering and returns a snapshot of the whole queue.
        /// </summary>
        public DeviceTask[] GetTasksForApprove()
        {
            return Tasks;
        }
        public DeviceTask[] GetUnsupportedTasks()
        {
            return Tasks;
        }
        public void ProcessTaskTrigger(DeviceTask.Trigger trigger, DataType dataType, bool mandatoryProcess)
        {
            foreach (DeviceTask task in Tasks)
                if (task.DataType == dataType)
                    task.ProcessTrigger(trigger, mandatoryProcess);
        }
        /// <summary>
        /// The highest-priority task that may run now: ready, or in progress with its step delay
        /// over, and not flagged for cancellation. Of equal priorities the first queued wins.
        /// </summary>
        public DeviceTask GetNextTask()
        {
            return Tasks.Where(t => (t.State == DeviceTask.TaskState.ReadyToExecution || t.State == DeviceTask.TaskState.InProgress)
                && t.NextStepDelay == 0 && t.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess) == null)
                .OrderByDescending(t => t.Priority).FirstOrDefault();
        }

        public DeviceSettings DeviceSettings
        {
            get
            {
                return this.deviceSettings;
            }
            set
            {
                this.deviceSettings = value;
            }
        }
        /// <summary>
        /// The kind of device the catalogue's adapters are named after: the ID_DeviceType datum
        /// when the device holds one, else its Type.
        /// </summary>
        public virtual string Name
        {
            get { return localDataObjects.TryGetValue(DataType.ID_DeviceType, out object name) && name != null ? name.ToString() : Type.ToString(); }
        }
        /// <summary>The names the batch window knows the device by: its serial and its kind.</summary>
        public string id
        {
            get { return Serial; }
        }
        public enum Modification { Unknown, ESM, X21BT, X21NG, X21TM }
        /// <summary>The settings layout a remote unit holds, by the model whose settings file describes it.</summary>
        public enum SettingsType { Unknown, X21BT, X21NG, X21TM }
        public Modification modification
        {
            get { return (Modification)Type; }
        }
        public DeviceProvider DeviceProvider
        {
            get { return Provider; }
        }
        /// <summary>The stored data by type, read-only.</summary>
        public IReadOnlyDictionary<DataType, object> Data
        {
            get { return localDataObjects; }
        }
        /// <summary>Execution while a batch update runs on the device.</summary>
        public DeviceTask.Mode ActiveMode { get; set; }
        /// <summary>A device that reads the car itself, so it has no car ID of its own.</summary>
        public virtual bool CarParser
        {
            get { return false; }
        }
        public virtual bool DevourerMI1_V10
        {
            get { return false; }
        }
        private FWVersion StoredFirmwareVersion
        {
            get { return localDataObjects.TryGetValue(DataType.Version_Firmware, out object version) ? version as FWVersion : null; }
        }
        /// <summary>The build date of the firmware (Version_Firmware), null when unknown.</summary>
        public DateTime? FirmwareDate
        {
            get
            {
                FWVersion version = StoredFirmwareVersion;
                return version == null || version.month == 0 || version.day == 0 ? (DateTime?)null : new DateTime(2000 + version.year, version.month, version.day);
            }
        }
        /// <summary>The firmware version, major in the high byte; null when unknown.</summary>
        public ushort? FirmwareVersion
        {
            get
            {
                FWVersion version = StoredFirmwareVersion;
                return version == null ? (ushort?)null : (ushort)(version.majorVersion << 8 | version.minorVersion);
            }
        }
        public InternalVersions.Software Software
        {
            get { return (InternalVersions.Software)(FirmwareVersion ?? 0); }
        }

        /// <summary>
        /// A device value: a setting of bitSize bits from bitIndex of the settings byte at
        /// address, together with where it is held, so that SetValue can write it back.
        /// </summary>
        public static uint PackValue(uint address, byte bitIndex, byte bitSize, uint value)
        {
            return address << 16 | (uint)(bitIndex & 0x0F) << 12 | (uint)(bitSize & 0x0F) << 8 | (value & ((1u << bitSize) - 1));
        }
        private byte[] SettingsData
        {
            get { return localDataObjects.TryGetValue(DataType.Data_Settings, out object data) ? data as byte[] : null; }
        }
        /// <summary>The device value held in the settings data (Data_Settings) there.</summary>
        public uint GetValue(uint address, byte bitIndex, byte bitSize)
        {
            byte[] data = SettingsData;
            uint value = data != null && address < data.Length ? (uint)data[address] >> bitIndex : 0;
            return PackValue(address, bitIndex, bitSize, value);
        }
        /// <summary>
        /// Writes a device value into the settings data and announces the changed data; a value
        /// the data cannot hold is ignored.
        /// </summary>
        public void SetValue(uint? value)
        {
            if (ParameterAvalibility(value) == AvalibilityState.NotAvalible)
                return;
            byte[] data = SettingsData;
            uint address = (uint)value >> 16;
            int bitIndex = (int)(value >> 12) & 0x0F, mask = ((1 << (int)((value >> 8) & 0x0F)) - 1) << bitIndex;
            data[address] = (byte)(data[address] & ~mask | ((int)value << bitIndex) & mask);
            SetData(DataType.Data_Settings, DataLocation.Local, data);
        }
        /// <summary>Whether the settings data holds the place of this device value.</summary>
        public AvalibilityState ParameterAvalibility(uint? value)
        {
            byte[] data = SettingsData;
            return value != null && data != null && ((uint)value >> 16) < data.Length ? AvalibilityState.Avalible : AvalibilityState.NotAvalible;
        }
        /// <summary>The car ID (immobiliser type) in the settings data.</summary>
        public ushort GetImmobType()
        {
            byte[] data = SettingsData;
            return data != null && data.Length >= USBDevice.ImmobTypeAddr + 2 ? Utils.GetUInt16LE(data, USBDevice.ImmobTypeAddr) : PSAEeprom.ZERO_IEEPROMTYPE;
        }
        public byte GetImmoKitID()
        {
            byte[] data = SettingsData;
            return data != null && data.Length > USBDevice.ImmoKitIDAddr ? data[USBDevice.ImmoKitIDAddr] : USBDevice.default_KitID;
        }
        public virtual Option GetOption(Param param, object settingsData)
        {
            return null;
        }
        /// <summary>Settings' GetOption for this device (null until Settings holds the device).</summary>
        public virtual Option GetOption(Param param, bool useDefaultOptions, out uint paramValue)
        {
            paramValue = 0;
            return deviceSettings?.Settings.GetOption(this, param, useDefaultOptions, out paramValue);
        }
        /// <summary>Settings' SetOption for this device: writes the option to its settings data.</summary>
        public virtual void SetOption(Param param, Option opt)
        {
            deviceSettings?.Settings.SetOption(this, param, opt);
        }
        public virtual string[] GetOptionsDiffInfo(string settingName, byte[] newData, byte[] originalData)
        {
            return null;
        }
        public virtual string[] GetOptionsInfo(string settingName, byte[] data)
        {
            return null;
        }
        public virtual int GetSettingLength(string settingName)
        {
            return 0;
        }
        public virtual void UpdateSettingLength(string settingName, int newLength, byte fillerValue)
        {

        }
        public virtual byte GetByteFromSetting(string settingName, int address)
        {
            return 0;
        }
        public virtual void SetByteToSetting(string settingName, int address, byte value)
        {

        }
        /// <summary>
        /// The default treats every licence index as installed.
        /// </summary>
        public virtual bool IsLicenseInstalled(byte licenseIndex)
        {
            return true;
        }

        public enum OperationType
        {
            GetLicenses,
            SetLicenses,
        }
        private DeviceTask operationTask;
        private byte[] licensesToSet;
        /// <summary>
        /// The result of the last licence operation, as the licensing window tells it: 0 when it
        /// went well, else why it failed; the device's provider sets it.
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>The licences the device was last found to hold (its provider sets it); null until read.</summary>
        public LicensedState lastLicensedState;
        /// <summary>The params of each licence panel by the panel's name, as the panels were last made.</summary>
        public Dictionary<string, Params> lastLicensedParameters;
        public string externalDeviceName
        {
            get { return DeviceName; }
        }
        public string lastGeneratedGUID
        {
            get { return UniqueID; }
        }
        /// <summary>A panel for each group of the device's licensed params; none by default.</summary>
        public virtual LicenseParametersPanel[] LicenseParametersPanels
        {
            get { return new LicenseParametersPanel[0]; }
        }
        /// <summary>
        /// The licence info the device holds (read from it when its licences are not known yet);
        /// false, with the reason in ErrorCode, when the last licence operation failed.
        /// </summary>
        public bool GetLicenseInfo(out byte[] data)
        {
            if (lastLicensedState == null)
                QueryLicensedState();
            data = localDataObjects.TryGetValue(DataType.Data_Licenses, out object info) ? info as byte[] : null;
            return data != null && ErrorCode == 0;
        }
        public void QueryLicensedState()
        {
            BeginOperation(OperationType.GetLicenses);
            WaitForEndOfOperation();
        }
        /// <summary>The licence request that the next SetLicenses operation sends to the device.</summary>
        public void Set_SetLicenses(object options, byte[] data)
        {
            licensesToSet = data;
        }
        /// <summary>Queues the operation's task for the device's provider; the licence info it gives is stored as Data_Licenses.</summary>
        public void BeginOperation(OperationType type)
        {
            bool set = type == OperationType.SetLicenses;
            operationTask = AddTask(DataType.Data_Licenses, set ? DeviceTask.Type.Set : DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "Licenses", null,
                set ? licensesToSet : null, DataLocation.Device, null, 10000, false);
        }
        /// <summary>Waits, at most the task's timeout, until the provider is done with the operation's task.</summary>
        public void WaitForEndOfOperation()
        {
            DeviceTask task = operationTask;
            System.Threading.SpinWait.SpinUntil(() => task.GetAppField(DeviceTask.DeviceTaskAppField.System_WasDeleted) != null, (int)task.Timeout);
        }
        /// <summary>
        /// The licences a device holds, from its licence info: a licence file whose signature the
        /// device checked licenses the titles it names, each ended by a zero byte.
        /// </summary>
        public class LicensedState
        {
            private readonly byte[] info;
            private readonly bool signatureChecked;

            public LicensedState(byte[] info, bool signatureChecked)
            {
                this.info = info;
                this.signatureChecked = signatureChecked;
            }
            public bool IsLicensed(string title, out byte[] result)
            {
                result = signatureChecked ? info : null;
                return result != null && System.Text.Encoding.ASCII.GetString(info).Split('\0').Contains(title);
            }
        }
        public static int GetLowByte(int value)
        {
            return value & 0xFF;
        }
        public static int GetHighByte(int value)
        {
            return value >> 8 & 0xFF;
        }
        public static bool GetBitValue(int value, int bit)
        {
            return (value >> bit & 1) != 0;
        }
        /// <summary>The smallest frame a device exchanges: one 64-byte USB packet.</summary>
        public static ushort GetMinDataChunkSize(DeviceType deviceType)
        {
            return 64;
        }
    }
}
