/*
 * Holds the vehicle and adapter selection for connected devices, plus each device's parameter
 * list, all drawn from an XML database loaded when the object is built. Adding a device runs a
 * fixed chain. GetSettingsType reads a car ID and kit ID from the device. FindModification, backed
 * by QueryCarID, GetKit and GetGeneralModification, turns those IDs into a manufacturer, model and
 * modification. LoadDeviceParameters and LoadParameters then find the device's adapter and mode in
 * that modification and in the general one, and merge their parameters into a DeviceSettings
 * entry. The Devices dictionary, whose entries are also stored on each Device, is the shared state
 * that GetOption, SetOption, CheckOptions and SetForcedParameters read and change. Changes are
 * announced through events, and StartOptionModification and FinishOptionModification fold
 * OnChangeSettings into one notification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using MelreLor.Properties;
using Xml2CSharp;
using System.Threading;
using static MelreLor.USBDevice;

namespace MelreLor
{
    /// <summary>
    /// One instance owns the loaded database and the current selection. The selection properties
    /// have private setters, so they change only through Clear, SetNoModification, the
    /// SelectModification paths, and LoadDeviceParameters, which sets GeneralModification.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// IsEnabledParam compares these member names as strings against each Param.TypeParameter,
        /// so renaming a member changes which database entries switch it on.
        /// </summary>
        public enum EnabledParamType { HideWizard, CheckIEVersion, CalcKey };
        /// <summary>
        /// Chooses the rule set in IsParameterVisible: InApplySettingsInfo also hides every
        /// parameter that is not writable.
        /// </summary>
        public enum ParamVisibleType { InSettingsPanel, InApplySettingsInfo };
        public enum SettingsType { Manufacturier, Model, Modification, GeneralModification };

        /// <summary>
        /// Parsed XML database, read once in the constructor. Every lookup method walks its
        /// IDSettings entries in order and returns the first hit.
        /// </summary>
        private ImmoControl database = null;
        /// <summary>
        /// Largest car ID over all IDSettings entries, computed in the constructor from each
        /// entry's first ID and its ID at the maximum modification.
        /// </summary>
        public ushort MaxCarID { get; private set; }
        /// <summary>
        /// The private SelectModification acts only while this is null, and Clear puts it back to
        /// null. When it is set, GetSettingsType uses it instead of the device's own entry.
        /// </summary>
        public IDSettingsType IDSettingsType { get; private set; }
        public Manufacturier Manufacturier { get; private set; }
        public Model Model { get; private set; }
        public Modification Modification { get; private set; }
        public Modification GeneralModification { get; private set; }
        /// <summary>
        /// Mode name that LoadDeviceParameters looks for in the adapter's Modes. The private
        /// SelectModification sets it to EVAWorkMode or CarParserWorkMode; Clear empties it.
        /// </summary>
        public string WorkMode { get; private set; }
        /// <summary>
        /// Starts from Program.TestVersion. LoadEmptyDeviceParameters uses it to decide whether to
        /// build placeholder parameters.
        /// </summary>
        public bool Testing { get; private set; } = Program.TestVersion;
        /// <summary>
        /// Per-device settings. Each DeviceSettings created here is also stored on
        /// Device.DeviceSettings, and DeviceSettings.SetParameterValue finds its device by looking
        /// itself up in this dictionary.
        /// </summary>
        public Dictionary<Device, DeviceSettings> Devices { get; private set; }
        /// <summary>
        /// Modes registered per device. ClearDeviceParameters resets them, and ClearDevices and
        /// RemoveDevice drop them.
        /// </summary>
        public Dictionary<Device, Mode> DeviceMode { get; private set; }

        /// <summary>
        /// Params checked by IsEnabledParam; while this is null, every flag reads as disabled.
        /// </summary>
        public Params EnabledParameters { get; private set; }
        /// <summary>
        /// Returns true as soon as a Param's TypeParameter equals the enum member's name; for
        /// example, CalcKey matches a param whose TypeParameter is "CalcKey". Params with a null
        /// TypeParameter are skipped, and a null list or no match gives false.
        /// </summary>
        public bool IsEnabledParam(Settings.EnabledParamType type)
        {
            if (EnabledParameters != null)
            {
                foreach (Param param in EnabledParameters.ParamList)
                {
                    if (param.TypeParameter != null)
                    {
                        if (param.TypeParameter == type.ToString())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Raised by SetOption(Param, Option) after a staged change, or once by
        /// FinishOptionModification when a batch changed something.
        /// </summary>
        public delegate void _OnChangeSettings(Settings sender);
        public event _OnChangeSettings OnChangeSettings;

        /// <summary>
        /// Raised only through RequestApplySettings.
        /// </summary>
        public delegate void _OnApplySettings(Settings sender);
        public event _OnApplySettings OnApplySettings;

        /// <summary>
        /// Raised by SetOption(Device, Param, Option) whenever the option is one of the parameter's
        /// choices, whether or not it was written to the device.
        /// </summary>
        public delegate void _OnUpdateDeviceParameters(Settings sender, Device device);
        public event _OnUpdateDeviceParameters OnUpdateDeviceParameters;

        /// <summary>
        /// Raised by SetOption(Param, Option) with the parameter whose staged value changed.
        /// </summary>
        public delegate void _OnUpdateOptions(Settings sender, Param param);
        public event _OnUpdateOptions OnUpdateOptions;

        /// <summary>
        /// Taken when Devices entries are replaced or removed, in LoadEmptyDeviceParameters,
        /// LoadParameters, ClearDevices and RemoveDevice. The methods that only read Devices
        /// iterate it without the lock.
        /// </summary>
        private object devicesLocker;
        /// <summary>
        /// True between StartOptionModification and FinishOptionModification. During that time
        /// SetOption(Param, Option) records a change instead of raising OnChangeSettings.
        /// </summary>
        private bool optionModificationInProgress;
        /// <summary>
        /// Set when a change was held back during a batch, so that FinishOptionModification raises
        /// OnChangeSettings exactly once.
        /// </summary>
        private bool anOptionModified;
        
        public Settings()
        {
            devicesLocker = new object();

            // The database must be loaded before the MaxCarID scan below reads IDSettings. The
            // file name comes from the application settings.
            database = new ImmoControl();
            database.Load(Properties.Settings.Default.CommonXmlFileName);

            Clear();

            // Both the start ID and the ID at the maximum modification of each entry are
            // candidates. For example, entries giving (0x0100, 0x01FF) and (0x0300, 0x03FF) leave
            // MaxCarID at 0x03FF. The i == 0 test takes the first entry's start ID
            // unconditionally.
            MaxCarID = 0;
            for (int i = 0; i < database.IDSettings.Count; i++)
            {
                ushort startID = Program.GetCarID(database.IDSettings[i]);
                ushort endID = Program.GetCarID(database.IDSettings[i], Program.GetModificationMaximum(database.IDSettings[i]));

                if (i == 0 || startID > MaxCarID)
                {
                    MaxCarID = startID;
                }
                if (endID > MaxCarID)
                {
                    MaxCarID = endID;
                }
            }
        }

        /// <summary>
        /// Resets the selection, WorkMode and IDSettingsType. It replaces both dictionaries with
        /// new empty ones rather than emptying them, so DeviceSettings references held by devices
        /// are left untouched; ClearDevices is the method that detaches devices.
        /// </summary>
        public void Clear()
        {
            Manufacturier = null;
            Model = null;
            Modification = null;
            GeneralModification = null;
            IDSettingsType = null;
            WorkMode = string.Empty;
            Devices = new Dictionary<Device, DeviceSettings>();
            DeviceMode = new Dictionary<Device, Mode>();
        }

        /// <summary>
        /// Collects the non-null, named manufacturers of every IDSettings entry in database order.
        /// Manufacturers under general settings are not included, and a name listed by several
        /// entries appears several times.
        /// </summary>
        public Manufacturier[] GetManufacturiers()
        {
            List<Manufacturier> manufacturiers = new List<Manufacturier>();

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                if (idsettings.Manufacturiers != null)
                {
                    foreach (Manufacturier manufacturier in idsettings.Manufacturiers)
                    {
                        if (manufacturier != null && !String.IsNullOrEmpty(manufacturier.Name))
                        {
                            manufacturiers.Add(manufacturier);
                        }
                    }
                }
            }

            return manufacturiers.ToArray();
        }

        /// <summary>
        /// Matches manufacturers by Name, not by reference, across every IDSettings entry. Within
        /// each entry, models from the general-settings manufacturers come before the entry's own,
        /// and nothing is deduplicated.
        /// </summary>
        public Model[] GetModels(Manufacturier manufacturier)
        {
            List<Model> models = new List<Model>();

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                Manufacturier[] generalManufacturiers = (idsettings.GeneralSettings != null) ? idsettings.GeneralSettings.Manufacturiers : null;
                Manufacturier[] manufacturiers = (idsettings.Manufacturiers != null) ? idsettings.Manufacturiers : null;
                // When an array is missing, the loop bound falls back to zero, so an entry without
                // general settings or manufacturers contributes nothing.
                for (int i = 0; i < (generalManufacturiers != null ? generalManufacturiers.Length : 0); i++)
                {
                    Manufacturier generalManufacturier = generalManufacturiers[i];

                    if (generalManufacturier != null && generalManufacturier.Name == manufacturier.Name)
                    {
                        for (int j = 0; j < (generalManufacturier.Models != null ? generalManufacturier.Models.Length : 0); j++)
                        {
                            models.Add(generalManufacturier.Models[j]);
                        }
                    }
                }

                for (int i = 0; i < (manufacturiers != null ? manufacturiers.Length : 0); i++)
                {
                    Manufacturier devManufacturier = manufacturiers[i];

                    if (devManufacturier != null && devManufacturier.Name == manufacturier.Name)
                    {
                        for (int j = 0; j < (devManufacturier.Models != null ? devManufacturier.Models.Length : 0); j++)
                        {
                            models.Add(devManufacturier.Models[j]);
                        }
                    }
                }
            }

            return models.ToArray();
        }

        /// <summary>
        /// Same walk as GetModels one level down, matched by model Name. It reads the top-level
        /// Models arrays of each entry and of its general settings, not the models nested under
        /// manufacturers.
        /// </summary>
        public Modification[] GetModifications(Model model)
        {
            List<Modification> modifications = new List<Modification>();

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                Model[] generalModels = (idsettings.GeneralSettings != null) ? idsettings.GeneralSettings.Models : null;
                Model[] models = (idsettings.Models != null) ? idsettings.Models : null;
                for (int i = 0; i < (generalModels != null ? generalModels.Length : 0); i++)
                {
                    Model generalModel = generalModels[i];

                    if (generalModel != null && generalModel.Name == model.Name)
                    {
                        for (int j = 0; j < (generalModel.Modifications != null ? generalModel.Modifications.Length : 0); j++)
                        {
                            modifications.Add(generalModel.Modifications[j]);
                        }
                    }
                }

                for (int i = 0; i < (models != null ? models.Length : 0); i++)
                {
                    Model devModel = models[i];

                    if (devModel != null && devModel.Name == model.Name)
                    {
                        for (int j = 0; j < (devModel.Modifications != null ? devModel.Modifications.Length : 0); j++)
                        {
                            modifications.Add(devModel.Modifications[j]);
                        }
                    }
                }
            }

            return modifications.ToArray();
        }

        /// <summary>
        /// A device counts as unsupported when its settings are not Supported, or when no adapter
        /// of the modification has an AdapterId equal to the device name. isDefault and isTesting
        /// start true and are cleared by any matched adapter that is not Default or not
        /// BetaVersion. With no devices, both stay true and the array is empty.
        /// </summary>
        public Device[] FindUnsupportedDevices(Modification modification, out bool isDefault, out bool isTesting)
        {
            List<Device> unsupportedDevices = new List<Device>();

            isDefault = true;
            isTesting = true;

            foreach (KeyValuePair<Device, DeviceSettings> device_deviceSettings in Devices)
            {
                bool deviceFound = false;
                if (device_deviceSettings.Value.Supported)
                {
                    Adapter[] adapters = modification.Adapters;
                    foreach (Adapter adapter in adapters)
                    {
                        if (adapter.AdapterId == device_deviceSettings.Key.Name)
                        {
                            if (!adapter.Default)
                            {
                                isDefault = false;
                            }
                            if (!adapter.BetaVersion)
                            {
                                isTesting = false;
                            }

                            deviceFound = true;
                            break;
                        }
                    }
                }

                // Supported devices with no matching adapter land here too, not only those whose
                // settings are marked unsupported.
                if (!deviceFound)
                {
                    unsupportedDevices.Add(device_deviceSettings.Key);
                }
            }

            return unsupportedDevices.ToArray();
        }

        /// <summary>
        /// Derives the IDs the private overload searches with. In Darkness mode a general
        /// modification uses Dark_NoCarID and KitMaximum; otherwise the modification's own CarId is
        /// used with Dark_NoKitID. The passed modification is handed on and takes priority over
        /// whatever the ID search finds.
        /// </summary>
        public bool SelectModification(Modification modification)
        {
            ushort carID;
            byte kitID;

            if (Program.Darkness && Program.IsGeneralModification(modification.Id))
            {
                carID = Program.Dark_NoCarID;
                kitID = Program.KitMaximum;
            }
            else
            {
                carID = modification.CarId;
                kitID = Program.Dark_NoKitID;
            }

            return SelectModification(null, null, modification, carID, kitID);
        }

        /// <summary>
        /// Only the first entry of Devices is consulted, because the loop either returns or breaks
        /// on it. An empty dictionary, or a failing GetSettingsType on that first device, gives
        /// false.
        /// </summary>
        public bool SelectModificationByDevices()
        {
            ushort carID;
            byte kitID;
                
            foreach (KeyValuePair<Device, DeviceSettings> device_deviceSettings in Devices)
            {
                Device device = device_deviceSettings.Key;
                if (GetSettingsType(device, out carID, out kitID))
                {
                    return SelectModification(null, null, null, carID, kitID);
                }
                break;
            }

            return false;
        }

        /// <summary>
        /// Drops only the vehicle selection; WorkMode, IDSettingsType and the registered devices
        /// stay as they are.
        /// </summary>
        public void SetNoModification()
        {
            Manufacturier = null;
            Model = null;
            Modification = null;
            GeneralModification = null;
        }

        /// <summary>
        /// Returns false without changes once IDSettingsType is set; otherwise it always returns
        /// true. If the ID search finds nothing outside Darkness mode and the car ID is not one of
        /// the two zero EEPROM types, the CarParser defaults with CarParserWorkMode are selected.
        /// In every other case non-null arguments win over found values and EVAWorkMode is used.
        /// With no find and no arguments, Modification ends up null and LoadDeviceParameters later
        /// returns false.
        /// </summary>
        private bool SelectModification(Manufacturier manufacturier, Model model, Modification modification, ushort carID, byte kitID)
        {
            if (IDSettingsType == null)
            {
                Manufacturier foundManufacturier;
                Model foundModel;
                Modification foundModification = FindModification(carID, kitID, out foundManufacturier, out foundModel);
                if (foundModification == null && !Darkness.IsDarkness && carID != PSAEeprom.ZERO_IEEPROMTYPE && carID != PSAEeprom.ZERO2_IEEPROMTYPE)
                {
                    Manufacturier = CarParser.DefaultManufacturier;
                    Model = CarParser.DefaultModel;
                    Modification = CarParser.DefaultModification;
                    // GeneralModification is cleared here and filled in again by
                    // LoadDeviceParameters.
                    GeneralModification = null;

                    WorkMode = Properties.Settings.Default.CarParserWorkMode;

                    // The warning shows the configured KeyType setting, not the carID that was
                    // searched for.
                    Log.File(LogType.Warning, $"Car ID '0x{Properties.Settings.Default.KeyType:X4}' {Language.Strings[13].Value} {Language.Strings[12].Value}");
                }
                else
                {
                    Manufacturier = manufacturier ?? foundManufacturier;
                    Model = model ?? foundModel;
                    Modification = modification ?? foundModification;
                    GeneralModification = null;

                    WorkMode = Properties.Settings.Default.EVAWorkMode;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A device not flagged CarParser gets its IDs from GetSettingsType, then a selection, then
        /// its parameters. Any false step returns false with Devices unchanged. A CarParser device
        /// is first registered with an unsupported, empty entry, so it is in Devices even if
        /// LoadDeviceParameters then fails; a successful load replaces that entry.
        /// </summary>
        public bool AddDevice(Device device)
        {
            if (!device.CarParser)
            {
                ushort carID;
                byte kitID;
                if (GetSettingsType(device, out carID, out kitID))
                {
                    if (Program.Darkness)
                    {
                        if (SelectModification(null, null, null, carID, kitID))
                        {
                            return LoadDeviceParameters(device);
                        }
                    }
                    else
                    {
                        if (SelectModification(null, null, null, carID, kitID))
                        {
                            return LoadDeviceParameters(device);
                        }
                    }
                }
            }
            else
            {
                LoadEmptyDeviceParameters(device, false);

                return LoadDeviceParameters(device);
            }
            return false;
        }

        /// <summary>
        /// Under the lock, resets each device's modes and detaches its DeviceSettings before
        /// emptying both dictionaries, so no device keeps a reference to a removed entry.
        /// </summary>
        public void ClearDevices()
        {
            lock (devicesLocker)
            {
                foreach (KeyValuePair<Device, DeviceSettings> device_deviceSettings in Devices)
                {
                    ClearDeviceParameters(device_deviceSettings.Key);
                    device_deviceSettings.Key.DeviceSettings = null;
                }

                Devices.Clear();
                DeviceMode.Clear();
            }
        }

        /// <summary>
        /// Modes are reset before the entry is removed, because ClearDeviceParameters finds them
        /// through the dictionaries. An unknown device passes through harmlessly, since both
        /// lookups check for the key or tolerate its absence.
        /// </summary>
        public void RemoveDevice(Device device)
        {
            lock (devicesLocker)
            {
                ClearDeviceParameters(device);

                Devices.Remove(device);
                device.DeviceSettings = null;
                DeviceMode.Remove(device);
            }
        }

        /// <summary>
        /// Runs the per-device check on every supported device, without stopping at the first
        /// change, so all devices are corrected. Returns true if any device produced at least one
        /// change message.
        /// </summary>
        public bool CheckOptions()
        {
            bool isChanged = false;

            foreach (KeyValuePair<Device, DeviceSettings> device_deviceSettings in Devices)
            {
                if (device_deviceSettings.Value.Supported)
                {
                    Device device = device_deviceSettings.Key;

                    if (CheckOptions(device).Length > 0)
                    {
                        isChanged = true;
                    }
                }
            }

            return isChanged;
        }

        /// <summary>
        /// For each parameter with options, the option for its default value is compared with the
        /// option the device currently reports. When both exist and differ in name or value, the
        /// default is written through SetOption and a localized message is logged and returned.
        /// Devices[device] throws KeyNotFoundException for an unregistered device. Entries made by
        /// LoadEmptyDeviceParameters have no Mode and return no messages.
        /// </summary>
        public string[] CheckOptions(Device device)
        {
            List<string> changesInfo = new List<string>();

            DeviceSettings deviceSettings = Devices[device];
            if (deviceSettings.Supported && deviceSettings.Mode != null && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
            {
                foreach (Param param in deviceSettings.Parameters.ParamList)
                {
                    if (param != null && param.ComboboxOptions != null)
                    {
                        uint deviceValue = 0x00000000;
                        Xml2CSharp.Option defOption = GetOption(device, param, true, out deviceValue);
                        Xml2CSharp.Option devOption = GetOption(device, param, false, out deviceValue);

                        // A parameter whose default or current value has no matching option is
                        // left alone.
                        if ((defOption != null && devOption != null) && (defOption.OptionName != devOption.OptionName || defOption.Value != devOption.Value))
                        {
                            string changeInfo = $"'{param.Name}' {Language.Strings[210].Value} '{device.Name}' <{device.Serial}>";
                            changesInfo.Add(changeInfo);

                            SetOption(device, param, defOption);

                            Log.File(LogType.Default, changeInfo);
                        }
                    }
                }

                // defaultMisProtection and checkIOMap each add one message when they return true.
                // checkIOMap runs only when the adapter's IOMap_SetID is positive, with null
                // treated as zero.
                if (defaultMisProtection(device))
                {
                    string changeInfo = $"{Language.Strings[243].Value} '{device.Name}' <{device.Serial}>";
                    changesInfo.Add(changeInfo);
                }

                if ((deviceSettings.Adapter.IOMap_SetID ?? 0) > 0)
                {
                    if (checkIOMap(device, deviceSettings.IOMap))
                    {
                        string changeInfo = $"{Language.Strings[244].Value} '{device.Name}' <{device.Serial}>";
                        changesInfo.Add(changeInfo);
                    }
                }
            }

            return changesInfo.ToArray();
        }
        // Set forced parameters in EEPROM if adapter wasn't initialized of contains wrong values
        public void SetForcedParameters(Device device)
        {
            // Walks ForcedParameters and, for each entry with ForcedValueAfterInit, visits the
            // options carrying that value. The value is written when the device reports it
            // available and its current option differs or cannot be resolved. In Darkness mode it
            // is also written when the device reports it not available. A forced value with no
            // matching option throws, possibly after earlier parameters were already written.
            DeviceSettings deviceSettings = Devices[device];
            if (deviceSettings.Supported && deviceSettings.ForcedParameters != null && deviceSettings.ForcedParameters.ParamList != null)
            {
                foreach (Param param in deviceSettings.ForcedParameters.ParamList)
                {
                    if (param != null && param.ForcedValueAfterInit != null)
                    {
                        bool paramMatched = false;
                        foreach (Option option in param.ComboboxOptions)
                        {
                            if (option.Value == param.ForcedValueAfterInit)
                            {
                                bool forceOptionValue = false;
                                if (device.ParameterAvalibility(param.ForcedValueAfterInit) != AvalibilityState.NotAvalible)
                                {
                                    uint paramValue;
                                    // GetOption searches Parameters by reference. Parameters that
                                    // ProcessForcedParam moved out of that list are therefore not
                                    // found, devOption is null for them, and the value is written
                                    // whenever it is available.
                                    Option devOption = GetOption(device, param, false, out paramValue);
                                    if (devOption == null || devOption.Value != param.ForcedValueAfterInit)
                                    {
                                        forceOptionValue = true;
                                    }
                                }
                                else if (Program.Darkness)
                                {
                                    forceOptionValue = true;
                                }

                                if (forceOptionValue)
                                {
                                    device.SetValue(param.ForcedValueAfterInit);

                                    Log.File(LogType.Default, $"'{option.OptionName}' <0x{param.ForcedValueAfterInit:X2}> {Language.Strings[30].Value} '{device.Name}' <{device.Serial}>");
                                }

                                paramMatched = true;
                            }
                        }
                        // Thrown only after every option was checked, so a later matching option
                        // still counts.
                        if (!paramMatched)
                        {
                            throw new Exception($"{Language.Strings[31].Value} '0x{param.ForcedValueAfterInit:X2}' {Language.Strings[32].Value} '{param.Name}'!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets other code raise OnApplySettings; without a subscriber nothing happens.
        /// </summary>
        public void RequestApplySettings()
        {
            if (OnApplySettings != null)
            {
                OnApplySettings(this);
            }
        }

        /// <summary>
        /// Resets the device's registered mode and the Mode and GeneralMode its settings point to.
        /// Those Mode objects come straight from the database's adapters, so a reset affects every
        /// device whose settings point at the same mode. Callers hold devicesLocker.
        /// </summary>
        private void ClearDeviceParameters(Device device)
        {
            if (DeviceMode.ContainsKey(device))
            {
                DeviceMode[device].Reset();
            }

            if (Devices.ContainsKey(device))
            {
                Devices[device].Mode?.Reset();
                Devices[device].GeneralMode?.Reset();
            }
        }

        /// <summary>
        /// Registers a DeviceSettings entry with no adapter, mode or IOMap, replacing any existing
        /// one. Outside Testing the parameter list is null. In Testing, a supported entry gets an
        /// empty Params and an unsupported one gets a fixed list of two-option placeholder
        /// switches.
        /// </summary>
        private void LoadEmptyDeviceParameters(Device device, bool supported)
        {
            lock (devicesLocker)
            {
                ClearDeviceParameters(device);

                Params parameters = null;

                if (Testing)
                {
                    if (supported)
                    {
                        parameters = new Params();
                    }
                    else
                    {
                        // The size must match the slots filled below: five when CalculationKey
                        // adds the last entry, otherwise four.
                        parameters = new Params(Properties.Settings.Default.CalculationKey ? 5 : 4);

                        Param param0 = new Param();
                        // Each placeholder starts with Value "0x00" and offers options with values
                        // 0x00 and 0x01.
                        param0.Name = "Charger";
                        param0.Description = "";
                        param0.Value = "0x00";
                        param0.TypeAccess = "public";
                        param0.ComboboxOptions = new Option[2];

                        param0.ComboboxOptions[0] = new Option();
                        param0.ComboboxOptions[0].OptionName = "Disabled";
                        param0.ComboboxOptions[0].Value = 0x00;

                        param0.ComboboxOptions[1] = new Option();
                        param0.ComboboxOptions[1].OptionName = "Disabled2 Default";
                        param0.ComboboxOptions[1].Value = 0x01;

                        parameters.ParamList[0] = param0;

                        Param param1 = new Param();
                        param1.Name = "TPMS";
                        param1.Description = "";
                        param1.Value = "0x00";
                        param1.TypeAccess = "public";
                        param1.ComboboxOptions = new Option[2];

                        param1.ComboboxOptions[0] = new Option();
                        param1.ComboboxOptions[0].OptionName = "Disabled";
                        param1.ComboboxOptions[0].Value = 0x00;

                        param1.ComboboxOptions[1] = new Option();
                        param1.ComboboxOptions[1].OptionName = "Enabled";
                        param1.ComboboxOptions[1].Value = 0x01;

                        parameters.ParamList[1] = param1;

                        Param param2 = new Param();
                        param2.Name = "Relay 51";
                        param2.Description = "";
                        param2.Value = "0x00";
                        param2.TypeAccess = "public";
                        param2.ComboboxOptions = new Option[2];

                        param2.ComboboxOptions[0] = new Option();
                        param2.ComboboxOptions[0].OptionName = "Disabled";
                        param2.ComboboxOptions[0].Value = 0x00;

                        param2.ComboboxOptions[1] = new Option();
                        param2.ComboboxOptions[1].OptionName = "Enabled Default";
                        param2.ComboboxOptions[1].Value = 0x01;

                        parameters.ParamList[2] = param2;

                        Param param3 = new Param();
                        param3.Name = "Robustness";
                        param3.Description = "";
                        param3.Value = "0x00";
                        param3.TypeAccess = "public";
                        param3.ComboboxOptions = new Option[2];

                        param3.ComboboxOptions[0] = new Option();
                        param3.ComboboxOptions[0].OptionName = "Disabled";
                        param3.ComboboxOptions[0].Value = 0x00;

                        param3.ComboboxOptions[1] = new Option();
                        param3.ComboboxOptions[1].OptionName = "Enabled Default";
                        param3.ComboboxOptions[1].Value = 0x01;

                        parameters.ParamList[3] = param3;

                        // The same setting that sized the list decides whether the fifth slot is
                        // filled, so the array never has an empty tail.
                        if (Properties.Settings.Default.CalculationKey)
                        {
                            Param param4 = new Param();
                            param4.Name = "Calculation key";
                            param4.Description = "";
                            param4.Value = "0x00";
                            param4.TypeAccess = "public";
                            param4.ComboboxOptions = new Option[2];

                            param4.ComboboxOptions[0] = new Option();
                            param4.ComboboxOptions[0].OptionName = "Calculated Key Default";
                            param4.ComboboxOptions[0].Value = 0x00;

                            param4.ComboboxOptions[1] = new Option();
                            param4.ComboboxOptions[1].OptionName = "Original Key";
                            param4.ComboboxOptions[1].Value = 0x01;

                            parameters.ParamList[4] = param4;
                        }
                    }
                }

                // The chained assignment stores the same object both in the dictionary and on the
                // device.
                Devices[device] = device.DeviceSettings = new DeviceSettings(this, supported, null, null, null, null, null, null, null, parameters, null);
            }
        }

        /// <summary>
        /// Needs a selected Modification. It looks up the adapter named like the device and that
        /// adapter's WorkMode mode. It then finds the general modification through
        /// CarParser.GeneralAdapterID, with its adapter and GeneralWorkMode mode. All four must
        /// exist before LoadParameters runs. GeneralModification is assigned even when a later
        /// lookup fails.
        /// </summary>
        private bool LoadDeviceParameters(Device device)
        {
            if (Modification != null)
            {
                // Search for adapter (hardware)
                Adapter pAdapter = null;
                bool adapterFound = GetAdapter(device, Modification, out pAdapter);

                // Search for mode (adapter ID)
                Mode pMode = null;
                // The && short-circuits, so the mode lookup runs only when an adapter was found;
                // the same guard protects each later lookup.
                bool modeFound = adapterFound && GetAdapterMode(device, pAdapter, WorkMode, out pMode);

                // Search for general adapter
                GeneralModification = FindModification(CarParser.GeneralAdapterID, out Manufacturier gManufacturier, out Model gModel);
                Adapter gAdapter = null;
                bool gAdapterFound = (GeneralModification != null) && GetAdapter(device, GeneralModification, out gAdapter);

                // Search for general adapter mode
                Mode gMode = null;
                bool gModeFound = gAdapterFound && GetAdapterMode(device, gAdapter, Properties.Settings.Default.GeneralWorkMode, out gMode);

                // Search for parameters
                return adapterFound && modeFound && gAdapterFound && gModeFound && LoadParameters(device, Modification, pAdapter, pMode, gAdapter, gMode);
            }

            return false;
        }

        /// <summary>
        /// The first adapter whose AdapterId equals the device name wins. A null modification gives
        /// false with pAdapter null.
        /// </summary>
        private bool GetAdapter(Device device, Xml2CSharp.Modification modif, out Adapter pAdapter)
        {
            if (modif != null)
            {
                Adapter[] adapters = modif.Adapters;
                foreach (Adapter adapter in adapters)
                {
                    if (adapter.AdapterId == device.Name)
                    {
                        pAdapter = adapter;
                        return true;
                    }
                }
            }
            pAdapter = null;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of ModeName with workMode; the first match wins and no
        /// match gives null.
        /// </summary>
        private bool GetAdapterMode(Device device, Adapter adapter, string workMode, out Mode pMode)
        {
            if (adapter != null)
            {
                Mode[] modes = adapter.Modes;
                foreach (Mode mode in modes)
                {
                    if (mode.ModeName == workMode)
                    {
                        pMode = mode;
                        return true;
                    }
                }
            }
            pMode = null;
            return false;
        }

        /// <summary>
        /// Returns the first modification, in database order, that holds an adapter either carrying
        /// adapterID or of Type KIT or ADAPTER with Type2 ANY. The second condition ignores the ID,
        /// so such an adapter earlier in the database is returned even when a later one carries the
        /// exact ID. A null or empty ID gives null outputs.
        /// </summary>
        private Modification FindModification(string adapterID, out Manufacturier manufacturier, out Model model)
        {
            if (!String.IsNullOrEmpty(adapterID))
            {
                // In Darkness mode a general ID is resolved by car ID instead, using Dark_NoCarID
                // and KitMaximum.
                if (Program.Darkness && Program.IsGeneralModification(adapterID))
                {
                    return FindModification(Program.Dark_NoCarID, Program.KitMaximum, out manufacturier, out model);
                }
                else
                {
                    foreach (IDSettingsType idsettings in database.IDSettings)
                    {
                        Manufacturier[] manufacturiers = idsettings.Manufacturiers;
                        foreach (Manufacturier currentManufacturier in manufacturiers)
                        {
                            Model[] models = currentManufacturier.Models;
                            foreach (Model currentModel in models)
                            {
                                Modification[] modifications = currentModel.Modifications;
                                foreach (Modification modification in modifications)
                                {
                                    Adapter[] adapters = modification.Adapters;
                                    foreach (Adapter adapter in adapters)
                                    {
                                        if ((adapter.AdapterId == adapterID) || ((adapter.Type != null) && ((adapter.Type == AdapterType.KIT) || (adapter.Type == AdapterType.ADAPTER)) && (adapter.Type2 == AdapterType2.ANY)))
                                        {
                                            manufacturier = currentManufacturier;
                                            model = currentModel;
                                            return modification;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            model= null;
            manufacturier = null;
            return null;
        }

        /// <summary>
        /// Resolves in stages, and the first hit of a stage wins. First comes a normal modification
        /// matched by QueryCarID. Next, a kit modification searched with Dark_NoKitID, then a
        /// general-settings modification. Last, only for a Darkness non-car ID, any general
        /// modification whose car ID answer is at or above Dark_NoCarID. If every stage fails, all
        /// outputs are null.
        /// </summary>
        private Modification FindModification(ushort carID, byte kitID, out Manufacturier manufacturier, out Model model)
        {
            ushort pCarID;

            bool forceModification = false;
            // In Darkness mode a non-car ID is searched as Dark_NoCarID with KitMaximum, and it
            // enables the final fallback stage.
            if (Program.Darkness && Program.IsNonCarID(carID))
            {
                carID = Program.Dark_NoCarID;
                kitID = Program.KitMaximum;
                forceModification = true;
            }

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                Manufacturier[] manufacturiers = idsettings.Manufacturiers;
                foreach (Manufacturier currentManufacturier in manufacturiers)
                {
                    Model[] models = currentManufacturier.Models;
                    foreach (Model currentModel in models)
                    {
                        Modification[] modifications = currentModel.Modifications;
                        foreach (Modification modification in modifications)
                        {
                            // QueryCarID may report a normalized ID through pCarID. When that
                            // differs from carID, the match still counts if IsKitContainsCarID
                            // finds any kit for kitID and carID; that test does not look at this
                            // modification.
                            if (QueryCarID(modification, carID, out pCarID) && (pCarID == carID || IsKitContainsCarID(kitID, carID)))
                            {
                                manufacturier = currentManufacturier;
                                model = currentModel;
                                return modification;
                            }
                        }
                    }
                }
            }

            // The caller's kit ID is replaced here, so the kit stage always searches with
            // Dark_NoKitID.
            kitID = Program.Dark_NoKitID;

            if (GetKit(kitID, carID, out manufacturier, out model, out Modification foundModif))
            {
                return foundModif;
            }

            if (GetGeneralModification(carID, out manufacturier, out model, out Modification foundGeneralModif))
            {
                return foundGeneralModif;
            }

            if (forceModification)
            {
                foreach (IDSettingsType idsettings in database.IDSettings)
                {
                    // Entries without general settings contribute an empty array.
                    Manufacturier[] manufacturiers = idsettings.GeneralSettings?.Manufacturiers ?? new Manufacturier[0];
                    foreach (Manufacturier currentManufacturier in manufacturiers)
                    {
                        Model[] models = currentManufacturier.Models;
                        foreach (Model currentModel in models)
                        {
                            Modification[] modifications = currentModel.Modifications;
                            foreach (Modification modification in modifications)
                            {
                                if (QueryCarID(modification, Program.Dark_NoCarID, out pCarID) && pCarID >= Program.Dark_NoCarID)
                                {
                                    manufacturier = currentManufacturier;
                                    model = currentModel;
                                    return modification;
                                }
                            }
                        }
                    }
                }
            }

            manufacturier = null;
            model = null;
            return null;
        }

        /// <summary>
        /// Tries four rules in order, each taken from a modification attribute: an exact non-zero
        /// CarId, bit-style masks, a list of hex IDs, and a hex range. pCarID receives the matched
        /// ID, passed through Program.GetCarID for masks and ranges, and stays 0 when nothing
        /// matches. A mask character other than 0 or 1 throws.
        /// </summary>
        private bool QueryCarID(Modification modif, ushort currentCarID, out ushort pCarID)
        {
            string[] splittedSearch;
            uint searchNumber;
            ushort[] splittedRange;

            pCarID = 0;
            if (modif.CarId != 0 && modif.CarId == currentCarID)
            {
                pCarID = modif.CarId;
                return true;
            }

            if (!String.IsNullOrEmpty(modif.CarIdMask))
            {
                // Masks are space-separated. Each 0 becomes the regex wildcard '.', while 1 stays
                // literal, so mask 1000 becomes "1..." and matches any four-digit hex ID starting
                // with 1, such as 1A2B.
                string[] splittedMask = modif.CarIdMask.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                for (int k = 0; k < splittedMask.Length; k++)
                {
                    foreach (char simbol in splittedMask[k])
                    {
                        if (simbol != '0' && simbol != '1')
                        {
                            throw new Exception("Invalid symbol '" + simbol + "' in mask '" + splittedMask[k] + "'");
                        }
                    }
                    splittedMask[k] = splittedMask[k].Replace('0', '.');
                }

                // X4 gives exactly four upper-case hex digits for a ushort, so only four-character
                // masks can match here. The equal-length test makes the unanchored regex act as a
                // whole-string match.
                string sCurrentCarID = currentCarID.ToString("X4");
                for (int k = 0; k < splittedMask.Length; k++)
                {
                    if (sCurrentCarID.Length == splittedMask[k].Length)
                    {
                        if (Regex.IsMatch(sCurrentCarID, splittedMask[k]))
                        {
                            pCarID = Program.GetCarID(Convert.ToUInt16(sCurrentCarID, 16));
                            return true;
                        }
                    }
                }

                // A second pass handles IDs whose last three hex digits do not fit in a byte. For
                // 1A2B the tail A2B is 0xA2B and fails to parse, so the string becomes 00A2B,
                // five-character masks are tried, and a match yields GetCarID(0x0A2B). An ID like
                // 1023, whose tail 023 parses, skips this pass.
                if (!Byte.TryParse(sCurrentCarID.Remove(0, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte _))
                {
                    sCurrentCarID = "00" + sCurrentCarID.Remove(0, 1);

                    for (int k = 0; k < splittedMask.Length; k++)
                    {
                        if (sCurrentCarID.Length == splittedMask[k].Length)
                        {
                            if (Regex.IsMatch(sCurrentCarID, splittedMask[k]))
                            {
                                pCarID = Program.GetCarID(Convert.ToUInt16(sCurrentCarID, 16));
                                return true;
                            }
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(modif.CarIdSearch))
            {
                splittedSearch = modif.CarIdSearch.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string search in splittedSearch)
                {
                    // Each entry is parsed as hex; a non-hex entry throws FormatException before
                    // later entries are tried.
                    searchNumber = Convert.ToUInt32(search, 16);

                    if (currentCarID == searchNumber)
                    {
                        pCarID = Convert.ToUInt16(search, 16);
                        return true;
                    }
                }
            }

            if (!String.IsNullOrEmpty(modif.CarIdRange))
            {
                // Only a two-value range is used. A hit keeps the first hex digit of the range
                // start and the last three digits of the car ID: a range 1F00 to 2100 with car ID
                // 2050 yields GetCarID(0x1050).
                splittedRange = Program.SplitUShort(modif.CarIdRange);
                if (splittedRange.Length == 2)
                {
                    if (currentCarID >= splittedRange[0] && currentCarID <= splittedRange[1])
                    {
                        pCarID = Program.GetCarID(Convert.ToUInt16(splittedRange[0].ToString("X4")[0] + currentCarID.ToString("X4").Substring(1), 16));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The zero EEPROM types never belong to a kit; for any other ID the result is whether
        /// GetKit finds a kit modification for the pair.
        /// </summary>
        private bool IsKitContainsCarID(byte kitID, ushort carID)
        {
            Manufacturier manufCarID;
            Model modelCarID;
            Modification modifCarID;

            if (carID == PSAEeprom.ZERO_IEEPROMTYPE || carID == PSAEeprom.ZERO2_IEEPROMTYPE)
            {
                return false;
            }

            return GetKit(kitID, carID, out manufCarID, out modelCarID, out modifCarID);
        }

        /// <summary>
        /// Rejects the two zero EEPROM types, and dark car IDs paired with a kit ID that is not
        /// dark but is extra. Only models with IsKit equal to 1 are searched. A modification
        /// qualifies when Program.IsKitGreaterThan says kitID is not above its Id and QueryCarID
        /// accepts carID.
        /// </summary>
        private bool GetKit(byte kitID, ushort carID, out Manufacturier foundManuf, out Model foundModel, out Modification foundModif)
        {
            if ((carID == PSAEeprom.ZERO_IEEPROMTYPE) || (carID == PSAEeprom.ZERO2_IEEPROMTYPE)
                || (Program.IsDarkCarID(carID) && (!Program.IsDarkKitID(kitID) && Program.IsExtraKit(kitID))))
            {
                foundManuf = null;
                foundModel = null;
                foundModif = null;
                return false;
            }

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                Manufacturier[] manufacturiers = idsettings.Manufacturiers;
                foreach (Manufacturier currentManufacturier in manufacturiers)
                {
                    Model[] models = currentManufacturier.Models;
                    foreach (Model currentModel in models)
                    {
                        if (currentModel.IsKit == 1)
                        {
                            Modification[] modifications = currentModel.Modifications;
                            foreach (Modification modification in modifications)
                            {
                                if (!Program.IsKitGreaterThan(kitID, modification.Id) && QueryCarID(modification, carID, out _))
                                {
                                    foundManuf = currentManufacturier;
                                    foundModel = currentModel;
                                    foundModif = modification;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            foundManuf = null;
            foundModel = null;
            foundModif = null;
            return false;
        }

        /// <summary>
        /// Searches only the manufacturers under GeneralSettings, returning the first QueryCarID
        /// match. In Darkness mode a general car ID is first replaced by Dark_NoCarID.
        /// </summary>
        private bool GetGeneralModification(ushort carID, out Manufacturier foundManuf, out Model foundModel, out Modification foundModif)
        {
            if (Program.Darkness && Program.IsGeneralModification(carID))
            {
                carID = Program.Dark_NoCarID;
            }

            foreach (IDSettingsType idsettings in database.IDSettings)
            {
                Manufacturier[] manufacturiers = idsettings.GeneralSettings?.Manufacturiers ?? new Manufacturier[0];
                foreach (Manufacturier manufacturier in manufacturiers)
                {
                    Model[] models = manufacturier.Models;
                    foreach (Model model in models)
                    {
                        Modification[] modifications = model.Modifications;
                        foreach (Modification modification in modifications)
                        {
                            if (QueryCarID(modification, carID, out _))
                            {
                                foundManuf = manufacturier;
                                foundModel = model;
                                foundModif = modification;
                                return true;
                            }
                        }
                    }
                }
            }

            foundManuf = null;
            foundModel = null;
            foundModif = null;
            return false;
        }

        /// <summary>
        /// Merges the general mode's parameters with the mode's, or uses the mode's alone when the
        /// general list is null. It then splits out forced parameters chosen by firmware and IOMap
        /// set ID. The IOMap comes from the general adapter's IOMap_SetID, else the adapter's, else
        /// the value read from the device. Returns false only when no parameters exist; every other
        /// path registers a supported DeviceSettings.
        /// </summary>
        private bool LoadParameters(Device device, Modification modification, Adapter adapter, Mode mode, Adapter generalAdapter, Mode generalMode)
        {
            // Merge general and device adapters (mode) parameters
            Params parameters = (generalMode.Parameters != null) ? generalMode.Parameters.MergeWithMainParams(mode.Parameters, false, false) : mode.Parameters;
            if (parameters != null)
            {
                Params additionalParameters = new Params();

                // Load all forced parameters, also remove its from device settings parameters list
                Params forcedParameters = null;
                Param[] paramList = parameters.ParamList;
                // The loop runs over the array captured before ProcessForcedParam replaces
                // parameters.ParamList, so removing entries does not shift the indexes being
                // walked.
                for (int i = 0; i < paramList.Length; i++)
                {
                    Param param = paramList[i];

                    if (param != null && param.Forced != null)
                    {
                        // The first ForcedParam wins that meets three conditions. Its FirmwareDate
                        // is non-null and equals the device's. Its FirmwareVersion is null or not
                        // above the device's. Its IOMap_SetID equals the general adapter's, the
                        // adapter's, or the one derived from the set ID stored on the device.
                        ForcedParam forcedParam = param.Forced.FirstOrDefault(x =>
                            x.FirmwareDate != null &&
                            x.FirmwareDate == device.FirmwareDate &&
                            (x.FirmwareVersion == null || x.FirmwareVersion <= device.FirmwareVersion) &&
                            (generalAdapter.IOMap_SetID == x.IOMap_SetID ||
                             adapter.IOMap_SetID == x.IOMap_SetID ||
                             General.getIOMap_SetID((int)device.GetValue(IOMAP_SetIDAddr, IOMAP_SetIDBitNum, IOMAP_SetIDSize)) == x.IOMap_SetID));

                        // A matching entry forces the value. A non-empty Forced list with no match
                        // marks the parameter inaccessible instead. An empty list leaves it as an
                        // ordinary parameter.
                        if (forcedParam != null)
                        {
                            ProcessForcedParam(param, forcedParam, ref forcedParameters, ref parameters, ref additionalParameters);
                        }
                        else if (param.Forced.Length > 0)
                        {
                            ProcessInaccessibleParam(param, ref forcedParameters);
                        }
                    }
                }

                // Update IOMap settings ID
                IOMap ioMap = General.getIOMap(modification, (int)((generalAdapter.IOMap_SetID != null) ? generalAdapter.IOMap_SetID : (adapter.IOMap_SetID != null) ? adapter.IOMap_SetID : device.GetValue(IOMAP_SetIDAddr, IOMAP_SetIDBitNum, IOMAP_SetIDSize)));

                // Check, save and load all forced parameters
                if (forcedParameters != null)
                {
                    // The forced list is placed ahead of the entries already collected for
                    // display.
                    additionalParameters.ParamList = forcedParameters.ParamList.Concat(additionalParameters.ParamList).ToArray();

                    lock (devicesLocker)
                    {
                        // This path returns before the CheckForcedParametersAfterInit2 check
                        // below.
                        Devices[device] = device.DeviceSettings = new DeviceSettings(this, true, adapter, mode, generalAdapter, generalMode, ioMap, null, forcedParameters, parameters, additionalParameters);
                    }

                    return true;
                }

                // Save and load without forced parameters (support repeated usage LoadParameters)
                lock (devicesLocker)
                {
                    // Assigning through the indexer means a repeated call replaces the earlier
                    // entry instead of adding one.
                    Devices[device] = device.DeviceSettings = new DeviceSettings(this, true, adapter, mode, generalAdapter, generalMode, ioMap, null, null, parameters, additionalParameters);
                }

                // With CheckForcedParametersAfterInit2, each additional parameter carrying
                // ForcedValueAfterInit must have a matching option and the device must already
                // hold that value. Otherwise it throws, after the device has already been
                // registered.
                if (Properties.Settings.Default.CheckForcedParametersAfterInit2)
                {
                    bool setNewValues = false;

                    foreach (Param param in additionalParameters.ParamList)
                    {
                        if (param.ForcedValueAfterInit != null)
                        {
                            bool paramMatched = false;
                            foreach (Option option in param.ComboboxOptions)
                            {
                                if (option.Value == param.ForcedValueAfterInit)
                                {
                                    uint paramValue;
                                    Option devOption = GetOption(device, param, false, out paramValue);
                                    if (devOption == null || devOption.Value != param.ForcedValueAfterInit)
                                    {
                                        setNewValues = true;
                                        break;
                                    }

                                    paramMatched = true;
                                }
                            }
                            if (!paramMatched || setNewValues)
                            {
                                throw new Exception($"{Language.Strings[31].Value} '0x{param.ForcedValueAfterInit:X2}' {Language.Strings[32].Value} '{param.Name}'!");
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no option carries ForcedValue, leaving the parameter in the normal
        /// list. On a match it rewrites the Param with the forced address, default, after-init
        /// value and access. It gives the Param a new Option with the matching option's name and
        /// the forced value, and appends it to the forced list. It removes every same-named
        /// parameter from parameters and adds it to the display-only additional list.
        /// forcedParameters is passed by ref because it is created here on first use.
        /// </summary>
        private void ProcessForcedParam(Param param, ForcedParam forcedParam, ref Params forcedParameters, ref Params parameters, ref Params additionalParameters)
        {
            // Check matched value
            bool paramMatched = false;
            Option currentOption = null;
            foreach (Option option in param.ComboboxOptions)
            {
                if (option.Value == forcedParam.ForcedValue)
                {
                    paramMatched = true;
                    currentOption = option;
                    break;
                }
            }

            // When value mismatch, do nothing
            if (paramMatched)
            {
                Option forcedOption = new Option();
                forcedOption.OptionName = currentOption.OptionName;
                forcedOption.Value = forcedParam.ForcedValue;

                // Modify Param values
                param.Value = forcedOption.OptionName;
                param.Address = forcedParam.Address;
                param.BitDefaultValue = forcedParam.ForcedValue;
                param.ForcedValueAfterInit = forcedParam.ForcedValueAfterInit;
                param.TypeAccess = forcedParam.TypeAccess;

                // Add a forced parameter to list (and create a forced parameters list also)
                param.ForcedParamValue = forcedParam.ForcedValue;
                param.ForcedParamOption = forcedOption;

                if (forcedParameters == null)
                {
                    forcedParameters = new Params();
                }

                // Each append builds a new array, so the lists grow one element per forced
                // parameter.
                forcedParameters.ParamList = forcedParameters.ParamList.Concat(new Param[] { param }).ToArray();

                // Remove forced and protected parameter from current parameters list (it readonly now, added previously in additional parameters)
                parameters.ParamList = parameters.ParamList.Where(x => x.Name != param.Name).ToArray();

                // Add a param to additional parameters list (visual only)
                param.ForcedParamValue = forcedParam.ForcedValue;
                param.ForcedParamOption = forcedOption;

                additionalParameters.ParamList = additionalParameters.ParamList.Concat(new Param[] { param }).ToArray();
            }
        }

        /// <summary>
        /// Marks the parameter with PSAEeprom.InaccessibleAccess and appends a localized suffix to
        /// its Name. It then adds the parameter to the forced list, creating that list on first
        /// use. Unlike ProcessForcedParam, it leaves the parameter in the normal list.
        /// </summary>
        private void ProcessInaccessibleParam(Param param, ref Params forcedParameters)
        {
            // Inaccessible only (when value mismatch)
            // Modify Param values
            param.TypeAccess = PSAEeprom.InaccessibleAccess;
            param.Name += Language.Strings[33].Value;

            // Add a forced parameter to list (and create a forced parameters list also)
            if (forcedParameters == null)
            {
                forcedParameters = new Params();
            }

            forcedParameters.ParamList = forcedParameters.ParamList.Concat(new Param[] { param }).ToArray();
        }

        /// <summary>
        /// Returns the first additional-settings block whose Name equals the GeneralWorkMode
        /// setting, or null.
        /// </summary>
        private AdditionalSettings GetAdditionalSettings(Xml2CSharp.Adapter adapter)
        {
            if (adapter.AdditionalSettings != null)
            {
                for (int j = 0; j < adapter.AdditionalSettings.Length; j++)
                {
                    if (adapter.AdditionalSettings[j].Name == Properties.Settings.Default.GeneralWorkMode)
                    {
                        return adapter.AdditionalSettings[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the firmware links of that block in order and returns the first file that exists
        /// and has content, as a byte array typed as object. A failing link is logged as a warning
        /// when more links follow; on the last link the error is thrown again carrying only its
        /// message. Links with a null File are skipped, so null comes back when no link has a file,
        /// or when the last link lacks one after earlier failures.
        /// </summary>
        public object GetFirmwareAdditionalResource(Adapter adapter)
        {
            if (adapter != null)
            {
                AdditionalSettings addSettings = GetAdditionalSettings(adapter);
                if (addSettings != null)
                {
                    if (addSettings.FirmwareLinks != null)
                    {
                        for (int j = 0; j < addSettings.FirmwareLinks.Length; j++)
                        {
                            if (addSettings.FirmwareLinks[j] != null && addSettings.FirmwareLinks[j].File != null)
                            {
                                try
                                {
                                    string firmwareFilePath = addSettings.FirmwareLinks[j].File;

                                    if (File.Exists(firmwareFilePath))
                                    {
                                        // The logged file size is formatted as at least four hex
                                        // digits.
                                        Log.File(LogType.Default, $"{Language.Strings[43].Value} '{firmwareFilePath}' <0x{new FileInfo(firmwareFilePath).Length:X4}>.");

                                        byte[] firmwareData = File.ReadAllBytes(firmwareFilePath);

                                        if (firmwareData != null && firmwareData.Length > 0)
                                        {
                                            Log.File(LogType.Default, $"{Language.Strings[44].Value} '{Thread.CurrentThread.ManagedThreadId}'.");
                                            return firmwareData;
                                        }
                                        else
                                        {
                                            throw new Exception($"{Language.Strings[45].Value} <0x{firmwareData.Length:X4}>!");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception($"{Language.Strings[46].Value} '{firmwareFilePath}'!");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from this link, including file read errors, is
                                    // caught here; only the position of the link decides between
                                    // warning and rethrow.
                                    if (addSettings.FirmwareLinks.Length > j + 1)
                                    {
                                        Log.File(LogType.Warning, $"{Language.Strings[47].Value} '{ex.Message}'!");
                                    }
                                    else
                                    {
                                        throw new Exception(ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        private bool GetSettingsType(Device device, out ushort carID, out byte kitID)
        {
            // The device's own entry: the index it holds as ID_SettingsType, else the first.
            IDSettingsType IDSettingsType = this.IDSettingsType ?? database.IDSettings[device.DataTypes.Contains(Device.DataType.ID_SettingsType) ? Convert.ToInt32(device.GetData(Device.DataType.ID_SettingsType)) : 0];
            // The local IDSettingsType shadows the property. It is the property when set, else the
            // index the device stores as ID_SettingsType, else entry 0. An index outside
            // IDSettings throws. Sources that the entry does not name leave these defaults in
            // place.
            carID = PSAEeprom.ZERO_IEEPROMTYPE;
            kitID = default_KitID;

            // The car ID comes from the LDK hardware settings or from the device's immobiliser
            // type, as the entry names.
            switch (IDSettingsType.CarIDSourceDevice)
            {
                case DeviceType.LDK:
                    carID = Program.ReadLDKDeviceHWIDSettings();
                    break;
                case DeviceType.IMMO:
                    carID = device.GetImmobType();
                    break;
                default:
                    break;
            }

            switch (IDSettingsType.KitIDSourceDevice)
            {
                case DeviceType.LDK:
                    // When the kit ID source is LDK, a car ID still at either zero type ends the
                    // lookup with false.
                    if (carID == PSAEeprom.ZERO_IEEPROMTYPE || carID == PSAEeprom.ZERO2_IEEPROMTYPE)
                    {
                        return false;
                    }

                    // The cast keeps the low byte of the value read, in the default unchecked
                    // context.
                    kitID = (byte)Program.ReadLDKDeviceHWIDSettings();
                    break;
                case DeviceType.IMMO:
                case DeviceType.RCHARGEABLE:
                    kitID = device.GetImmoKitID();
                    break;
                default:
                    break;
            }

            // In Darkness or test builds the kit ID must pass TestKitIDArray. A missing array
            // passes. In a test build, a default-length array starting with 0x00 passes. Otherwise
            // the array must have one slot per DeviceType name and contain kitID. Outside those
            // modes the result is always true.
            if (Program.Darkness || Program.TestVersion)
            {
                if (IDSettingsType.TestKitIDArray == null || (Program.TestVersion && IDSettingsType.TestKitIDArray.Length == default_TestKitIDArray && IDSettingsType.TestKitIDArray[0] == 0x00) || (IDSettingsType.TestKitIDArray.Length == Enum.GetNames(typeof(DeviceType)).Length && IDSettingsType.TestKitIDArray.Contains(kitID)))
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a one-element array holding the first parameter whose access type, address and
        /// bit index all match, or an empty array. The device must be registered.
        /// </summary>
        public Param[] GetParam(Device device, string setting, uint paramAddress, byte paramBitIndex)
        {
            DeviceSettings deviceSettings = Devices[device];
            if (deviceSettings.Supported && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
            {
                foreach (Param param in deviceSettings.Parameters.ParamList)
                {
                    if (param != null)
                    {
                        if (param.TypeAccess == setting && param.Address == paramAddress && param.BitIndex == paramBitIndex)
                        {
                            return new Param[] { param };
                        }
                    }
                }
            }
            return new Param[] { };
        }

        /// <summary>
        /// Searches every supported device in dictionary order and returns the first option
        /// resolved for a parameter with that name. A same-named parameter whose option cannot be
        /// resolved is skipped. With no result, param is null and paramValue is 0.
        /// </summary>
        public Option GetOption(string paramName, bool useDefaultOptions, out Param param, out uint paramValue)
        {
            foreach (Device device in Devices.Keys)
            {
                DeviceSettings deviceSettings = Devices[device];
                if (deviceSettings.Supported && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
                {
                    foreach (Param _param in deviceSettings.Parameters.ParamList)
                    {
                        if (_param.Name == paramName)
                        {
                            Option option = GetOption(device, _param, useDefaultOptions, out paramValue);
                            if (option != null)
                            {
                                param = _param;
                                return option;
                            }
                        }
                    }
                }
            }
            param = null;
            paramValue = 0x00000000;
            return null;
        }

        /// <summary>
        /// Opens a batch and clears the pending flag, so only changes made from now on count.
        /// </summary>
        public void StartOptionModification()
        {
            optionModificationInProgress = true;
            anOptionModified = false;
        }

        /// <summary>
        /// Closes the batch and raises OnChangeSettings once if SetOption recorded a change;
        /// otherwise nothing is raised.
        /// </summary>
        public void FinishOptionModification()
        {
            optionModificationInProgress = false;
            if (anOptionModified)
            {
                anOptionModified = false;

                if (OnChangeSettings != null)
                {
                    OnChangeSettings(this);
                }
            }
        }

        /// <summary>
        /// Looks the parameter up by reference in each supported device and resolves it for the
        /// first device that yields an option.
        /// </summary>
        public Option GetOption(Param param, bool useDefaultOptions, out uint paramValue)
        {
            foreach (Device device in Devices.Keys)
            {
                DeviceSettings deviceSettings = Devices[device];
                if (deviceSettings.Supported && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
                {
                    foreach (Param _param in deviceSettings.Parameters.ParamList)
                    {
                        if (_param == param)
                        {
                            Option option = GetOption(device, param, useDefaultOptions, out paramValue);
                            if (option != null)
                            {
                                return option;
                            }
                        }
                    }
                }
            }
            paramValue = 0x00000000;
            return null;
        }

        /// <summary>
        /// Stages, through SetOption, every option whose value equals the parameter's
        /// BitDefaultValue. If several options share that value, each is staged and the last one
        /// stays. Parameters not held by any device are skipped silently by SetOption.
        /// </summary>
        public void SetDefaultOptions(Params parameters)
        {
            if (parameters != null)
            {
                foreach (Param param in parameters.ParamList)
                {
                    foreach (Option option in param.ComboboxOptions)
                    {
                        if (option.Value == param.BitDefaultValue)
                        {
                            SetOption(param, option);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stages the choice on the Param without touching the device; a writable parameter gets
        /// ForcedParamValue and ForcedParamOption. With CheckForcedParametersAfterInit2 and a
        /// ForcedValueAfterInit, that value replaces ForcedParamValue while ForcedParamOption stays
        /// as set before. Then OnChangeSettings is raised, or deferred while a batch is open,
        /// followed by OnUpdateOptions. Only the first device holding the parameter is handled.
        /// </summary>
        public void SetOption(Param param, Option option)
        {
            foreach (DeviceSettings deviceSettings in Devices.Values)
            {
                if (deviceSettings.Supported && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
                {
                    foreach (Param _param in deviceSettings.Parameters.ParamList)
                    {
                        if (_param == param)
                        {
                            if (param.TypeAccess == WritableAccess)
                            {
                                param.ForcedParamValue = option.Value;
                                param.ForcedParamOption = option;
                            }

                            if (Properties.Settings.Default.CheckForcedParametersAfterInit2 && param.ForcedValueAfterInit != null)
                            {
                                bool paramMatched = false;
                                foreach (Option currentOption in param.ComboboxOptions)
                                {
                                    if (currentOption.Value == param.ForcedValueAfterInit)
                                    {
                                        paramMatched = true;
                                    }
                                }
                                if (!paramMatched)
                                {
                                    throw new Exception($"{Language.Strings[31].Value} '0x{param.ForcedValueAfterInit:X2}' {Language.Strings[32].Value} '{param.Name}'!");
                                }
                                param.ForcedParamValue = param.ForcedValueAfterInit;
                            }

                            if (OnChangeSettings != null)
                            {
                                // Inside a batch the event is deferred to
                                // FinishOptionModification. The flag is set only when
                                // OnChangeSettings has a subscriber.
                                if (optionModificationInProgress)
                                {
                                    anOptionModified = true;
                                }
                                else
                                {
                                    OnChangeSettings(this);
                                }
                            }

                            if (OnUpdateOptions != null)
                            {
                                OnUpdateOptions(this, param);
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null TypeVisible means visible. The named types map to the Darkness flag, the
        /// test-build flag, the device's DevourerMI1_V10 flag, or hidden, and unknown values stay
        /// visible. For the apply-settings summary, non-writable parameters are dropped first.
        /// </summary>
        public bool IsParameterVisible(Device device, Param param, ParamVisibleType visibleType)
        {
            if (visibleType == ParamVisibleType.InApplySettingsInfo)
            {
                if (param.TypeAccess != WritableAccess)
                {
                    return false;
                }
            }

            if (param.TypeVisible == null)
            {
                return true;
            }

            switch (param.TypeVisible)
            {
                case DarknessType: return Program.Darkness;
                case TestType: return Program.TestVersion;
                case InternalType: return false;
                case DevourerType: return device.DevourerMI1_V10;
                case HiddenType2: return false;
                default: return true;
            }
        }

        /// <summary>
        /// Resolves the option to show for a parameter in three ways. When the device reports
        /// BitDefaultValue not available but ForceBitDefaultValue available, the option for
        /// ForceBitDefaultValue is returned. Otherwise, with CheckForcedParametersAfterInit2 and a
        /// ForcedValueAfterInit, the forced value is reported. Otherwise the value is the default
        /// or the device's current bits, and the option carrying it is returned, or null.
        /// </summary>
        public Option GetOption(Device device, Param param, bool useDefaultOptions, out uint paramValue)
        {
            paramValue = 0;
            DeviceSettings deviceSettings = Devices[device];
            if (deviceSettings.Supported && deviceSettings.Parameters != null && deviceSettings.Parameters.ParamList != null)
            {
                foreach (Param _param in deviceSettings.Parameters.ParamList)
                {
                    if (_param == param)
                    {
                        if (device.ParameterAvalibility(param.BitDefaultValue) == AvalibilityState.NotAvalible
                            && device.ParameterAvalibility(param.ForceBitDefaultValue) != AvalibilityState.NotAvalible)
                        {
                            paramValue = param.ForceBitDefaultValue;
                            foreach (Option option in param.ComboboxOptions)
                            {
                                if (option.Value == param.ForceBitDefaultValue)
                                {
                                    return option;
                                }
                            }
                        }
                        else if (Properties.Settings.Default.CheckForcedParametersAfterInit2 && param.ForcedValueAfterInit != null)
                        {
                            paramValue = (uint)param.ForcedValueAfterInit;
                            Option defaultOption = null;
                            bool paramMatched = false;
                            // defaultOption ends as whichever of the forced-value and
                            // default-value options comes last in ComboboxOptions. If no option
                            // carries the forced value, the method throws.
                            foreach (Option option in param.ComboboxOptions)
                            {
                                if (option.Value == param.ForcedValueAfterInit)
                                {
                                    paramMatched = true;
                                    defaultOption = option;
                                }
                                else if (option.Value == param.BitDefaultValue)
                                {
                                    defaultOption = option;
                                }
                            }

                            if (!paramMatched)
                            {
                                throw new Exception($"{Language.Strings[31].Value} '0x{param.ForcedValueAfterInit:X2}' {Language.Strings[32].Value} '{param.Name}'!");
                            }

                            return defaultOption;
                        }
                        else
                        {
                            // With useDefaultOptions false the device bits at the parameter's
                            // address, bit index and size are read. A value with no option returns
                            // null while paramValue still carries what was read.
                            paramValue = useDefaultOptions ? param.BitDefaultValue : device.GetValue(param.Address, param.BitIndex, param.BitSize);
                            foreach (Option option in param.ComboboxOptions)
                            {
                                if (option.Value == paramValue)
                                {
                                    return option;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Acts only when option's value is one of the parameter's choices; otherwise nothing
        /// happens and no event fires. A writable parameter is written to the device. Without a
        /// ForcedValueAfterInit the write is logged, and for software below GalaHavaTa_v2_23 the
        /// choice is also staged on the Param; with a ForcedValueAfterInit, that value is staged
        /// instead.
        /// </summary>
        public void SetOption(Device device, Param param, Option option)
        {
            bool optionContains = false;
            foreach (Option _option in param.ComboboxOptions)
            {
                if (_option.Value == option.Value)
                {
                    optionContains = true;
                    break;
                }
            }

            if (optionContains)
            {
                if (param.TypeAccess == WritableAccess)
                {
                    device.SetValue(option.Value);

                    if (param.ForcedValueAfterInit == null)
                    {
                        Log.File(LogType.Default, $"'{option.OptionName}' <0x{option.Value:X2}> {Language.Strings[21].Value} '{device.Name}' <{device.Serial}>");

                        bool isGSPDevice = (device.Software >= InternalVersions.Software.GalaHavaTa_v2_23);
                        if (!isGSPDevice)
                        {
                            param.ForcedParamValue = option.Value;
                            param.ForcedParamOption = option;
                        }
                    }
                    else
                    {
                        param.ForcedParamValue = param.ForcedValueAfterInit;
                    }
                }

                // Throws when no option carries ForcedValueAfterInit, after the device write above
                // has already happened. Validation and OnUpdateDeviceParameters also run for
                // parameters that are not writable.
                if (Properties.Settings.Default.CheckForcedParametersAfterInit2 && param.ForcedValueAfterInit != null)
                {
                    bool paramMatched = false;
                    foreach (Option currentOption in param.ComboboxOptions)
                    {
                        if (currentOption.Value == param.ForcedValueAfterInit)
                        {
                            paramMatched = true;
                        }
                    }
                    if (!paramMatched)
                    {
                        throw new Exception($"{Language.Strings[31].Value} '0x{param.ForcedValueAfterInit:X2}' {Language.Strings[32].Value} '{param.Name}'!");
                    }
                }

                if (OnUpdateDeviceParameters != null)
                {
                    OnUpdateDeviceParameters(this, device);
                }
            }
        }
    }

    /// <summary>
    /// What LoadParameters or LoadEmptyDeviceParameters resolved for one device. Only Supported can
    /// change after construction.
    /// </summary>
    public class DeviceSettings
    {
        public Settings Settings { get; private set; }
        public bool Supported { get; set; }
        public Adapter Adapter { get; private set; }
        public Mode Mode { get; private set; }
        public Adapter GeneralAdapter { get; private set; }
        public Mode GeneralMode { get; private set; }
        /// <summary>
        /// Taken from the general adapter's set ID, else the adapter's, else the one stored on the
        /// device; null for empty entries.
        /// </summary>
        public IOMap IOMap { get; private set; }
        // Parameters for filling settings panel
        public Params InternalParameters { get; private set; }
        /// <summary>
        /// Forced and inaccessible parameters split out by LoadParameters; null when there are
        /// none.
        /// </summary>
        public Params ForcedParameters { get; private set; }
        /// <summary>
        /// Merged general and mode parameters, minus those moved out by ProcessForcedParam. The
        /// option methods of Settings search this list by reference.
        /// </summary>
        public Params Parameters { get; private set; }
        /// <summary>
        /// Display list: the forced parameters first, followed by those that ProcessForcedParam
        /// added.
        /// </summary>
        public Params AdditionalParameters { get; private set; }

        /// <summary>
        /// Stores every argument as given, without checks.
        /// </summary>
        public DeviceSettings(Settings settings, bool supported, Adapter adapter, Mode mode, Adapter generalAdapter, Mode generalMode, IOMap ioMap, Params internalParameters, Params forcedParameters, Params parameters, Params additionalParameters)
        {
            Settings = settings;
            Supported = supported;
            Adapter = adapter;
            Mode = mode;
            GeneralAdapter = generalAdapter;
            GeneralMode = generalMode;
            IOMap = ioMap;
            InternalParameters = internalParameters;
            ForcedParameters = forcedParameters;
            Parameters = parameters;
            AdditionalParameters = additionalParameters;
        }

        /// <summary>
        /// Writes value into the param's place in the settings data of the device these settings
        /// are for; WriteSettings then takes that data to the device.
        /// </summary>
        public void SetParameterValue(Param param, ref object value)
        {
            // Finds its own device by reference among Settings.Devices, so it works only while
            // this object is still the registered entry. First throws InvalidOperationException
            // once the entry was replaced or removed. The value is converted with Convert.ToUInt32
            // and packed with the parameter's address, bit index and size before the write.
            Device device = Settings.Devices.First(x => x.Value == this).Key;
            device.SetValue(Device.PackValue(param.Address, param.BitIndex, param.BitSize, Convert.ToUInt32(value)));
        }
    }
}
