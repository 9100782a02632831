/*
 * Defines three X21 unit models, X21BT, X21TM and X21NG, each giving X21Device its type, its extra
 * property grid settings, its service panels and its settings file name. Every panel is registered
 * with a data type code. DetermineDataType reads a code from the start of each incoming packet,
 * and GetLocalDataProcessor turns that code into a new decoder; a code left out of that method is
 * decoded by RawDataProcessor. UpdatableDataTypes lists each model's codes, including 0xFF_0000,
 * which has no panel. All three models check firmware images and read their version records with
 * the same byte layout.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Serialization;

using HidLibrary;

namespace MelreLor
{
    /// <summary>
    /// X21BT model: defines the BT 2.0 radio settings and seven service panels, each bound to a
    /// data type code.
    /// </summary>
    public class X21BT_Device : X21Device
    {
        /// <summary>
        /// The model is identified by this enum value; the other two classes return X21TM and
        /// X21NG.
        /// </summary>
        public override Device.DeviceType Type { get { return Device.DeviceType.X21BTWarrior; } }
        
        /// <summary>
        /// Each default is one of the values its converter lists; e.g. Power 31 is listed as "MAX"
        /// and frequency 2400000 as "2400MHZ".
        /// </summary>
        PropertyGridSetting[] x21BTSettings = new PropertyGridSetting[]
        {
            new PropertyGridSetting("Main.Frequency",               typeof(List<MyEnumConverter<uint>.EnableDisablePair>),    0xFFFFFFFF, "UITitle", "RF", "Frequency", "Device",              new MyEnumConverter<uint>(0xFFFFFFFF, "Searching", (uint) 0, "Locked")),
            new PropertyGridSetting("Main.BT_MTLK_Hop_Enable",      typeof(List<MyEnumConverter<uint>.EnableDisablePair>),   (uint) 0, "UITitle", "BT 2.0", "Hop", "Device",            new MyEnumConverter<uint>((uint)0, "Disable", (uint)1, "Enable")),
            new PropertyGridSetting("Main.BT_MTLK_Sequence_Number", typeof(string),                                           "000000000000000000000000000000000000000000000000", "UITitle", "BT 2.0", "Sequence Number", "Device"),
            new PropertyGridSetting("Main.BT_MTLK_DataRate",        typeof(List<MyEnumConverter<uint>.EnableBasedPair>),      (uint)640, "UITitle", "BT 2.0", "DataRate", "Device",                new MyEnumConverter<uint>((uint) 0, "ERROR", (uint) 640, "640Mbps")),
            new PropertyGridSetting("Main.BT_MTLK_Bandwidth",       typeof(List<MyEnumConverter<byte>.EnableBasedPair>),       (byte) 80, "UITitle", "BT 2.0", "Bandwidth(MHz)", "Device",          new MyEnumConverter<byte>((byte)0, "ERROR", (byte) 40, "40MHz", (byte)80, "80MHz")),
            new PropertyGridSetting("Main.BT_MTLK_FECType",         typeof(List<MyEnumConverter<byte>.EnableDisablePair>),     (byte) 1, "UITitle", "BT 2.0", "FEC", "Device",                     new MyEnumConverter<byte>((byte) 0, "Disabled/BPSK", (byte) 1, "Enabled/BPSK")),
            new PropertyGridSetting("Main.BT_MTLK_GuardInterval",   typeof(List<MyEnumConverter<ushort>.EnableBasedPair>),     (ushort) 53, "UITitle", "BT 2.0", "GI(0.8 usec)", "Device",         new MyEnumConverter<ushort>((ushort)0, "ERROR", (ushort)53, "53", (ushort)27, "27"), 16, 0),
            new PropertyGridSetting("Main.BT_MTLK_FFT",             typeof(List<MyEnumConverter<ushort>.EnableBasedPair>),    (ushort) 256, "UITitle", "BT 2.0", "FFT", "Device",                  new MyEnumConverter<ushort>((ushort)0, "ERROR", (ushort)256, "256", (ushort)512, "512")),
            new PropertyGridSetting("Main.BT_MTLK_Power",           typeof(List<MyEnumConverter<byte>.EnableBasedPair>),       (byte) 31, "UITitle", "BT 2.0", "Power", "Device",                   new MyEnumConverter<byte>((byte)0, "OFF", (byte)9, "LOW", (byte)18, "MED", (byte)31, "MAX")),
            new PropertyGridSetting("Main.BT_MTLK_HackMode",        typeof(List<MyEnumConverter<byte>.EnableDisablePair>),     (byte) 0, "UITitle", "BT 2.0", "Hack Mode", "Device",                new MyEnumConverter<byte>(0, "Normal", 1, "Backdoor")),
            new PropertyGridSetting("Main.BT_MTLK_Distance",        typeof(List<MyEnumConverter<byte>.EnableBasedPair>),       (byte)150, "UITitle", "BT 2.0", "UART DataRate(kbps)", "Device",      new MyEnumConverter<byte>(0, "ERROR", 75, "1", 150, "2", 255, "Max")),
            new PropertyGridSetting("Main.Peer1_MAC",               typeof(string),                                         "000000000000", "UITitle", "BT 2.0", "Destination MAC 1", "Device"),
            new PropertyGridSetting("Main.Peer2_MAC",               typeof(string),                                         "000000000000", "UITitle", "BT 2.0", "Destination MAC 2", "Device"),
            new PropertyGridSetting("Main.BT_MTLK_Frequency",       typeof(List<MyEnumConverter<uint>.EnableBasedPair>),      (uint) 2400000, "UITitle", "BT 2.0", "Frequency(MHz)", "Device",     new MyEnumConverter<uint>((uint)0, "ERROR", 2400000, "2400MHZ", 2420000, "2420MHZ", 2440000, "2440MHZ", 2460000, "2460MHZ", 2480000, "2480MHZ")),
        };
        /// <summary>
        /// The field itself is returned, not a copy, so a caller that replaces an element changes
        /// this instance's settings. Each instance builds its own array when it is constructed.
        /// </summary>
        protected override PropertyGridSetting[] ModelSettings { get { return x21BTSettings; } }

        /// <summary>
        /// Each panel name is paired with a data type code, and GetLocalDataProcessor must handle
        /// the same code; e.g. "Engine" uses 0xFF_000D, which is decoded by EngineDataProcessor.
        /// </summary>
        public override void CreateServicePanel(DeviceService service)
        {
            // Control and Engine pass false as the fourth argument, and Engine is the only one of
            // these seven panels with Priority.Low. The masks differ from panel to panel and are
            // passed through unchanged.
            service.CreateUnopenableService("Control", 0xFF_0002, 0x00_00FF, false, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.High);
            // Six of the seven panels use the X21BT_NORSAVIAOneWarrior state type, which adds
            // nothing to the base service page.
            service.CreateUnopenableService("X21State", 0xFF_000C, 0x6F_FF7B, true, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.High);
            service.CreateUnopenableService("Engine", 0xFF_000D, 0x00, false, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.Low);
            service.CreateUnopenableService("Anomalies", 0xFF_000E, 0x80_FF6F, true, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.High);
            // X21Params uses 0xFF_0001 in all three models, but each model maps it to its own
            // processor; here that is X21BTWarriorDataProcessor.
            service.CreateUnopenableService("X21Params",   0xFF_0001, 0x00_0000, true, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.High);
            // This is the only panel here with a different state type,
            // PPD42NS_ButtonControl_State, and its code goes to PPD42NSDataProcessor.
            service.CreateUnopenableService("PPD42NS Control",  0xFF_0003, 0x00_0000, true, typeof(PPD42NS_ButtonControl_State), Device.Priority.High);
            // COTA takes 0xFF_0004, which X21TM gives to its Control panel, so a code has meaning
            // only within one model.
            service.CreateUnopenableService("COTA",    0xFF_0004, 0x72_FF7F, true, typeof(X21BT_NORSAVIAOneWarrior_ServiceControl_State), Device.Priority.High);
        }

        /// <summary>
        /// 0xFF_0000 has no panel of its own; GetLocalDataProcessor maps it to the log processor.
        /// </summary>
        public override Device.DataType[] UpdatableDataTypes
        {
            // Eight codes: the seven panel codes in a different order, plus 0xFF_0000. Each code
            // has its own branch in GetLocalDataProcessor, so none of them reaches the
            // RawDataProcessor fallback.
            get { return new Device.DataType[] { (Device.DataType)0xFF_0003, (Device.DataType)0xFF_0002, (Device.DataType)0xFF_000C, (Device.DataType)0xFF_000D, (Device.DataType)0xFF_000E, (Device.DataType)0xFF_0004, (Device.DataType)0xFF_0001, (Device.DataType)0xFF_0000 }; }
        }

        /// <summary>
        /// The type is built from the received bytes. value must be a byte[] or the cast throws.
        /// </summary>
        public override Device.DataType DetermineDataType(object value)
        {
            // The code is the UInt32 read at offset 0, so dispatch depends only on the leading
            // bytes. For example, a packet whose first value is 0xFF_000D goes to
            // EngineDataProcessor.
            return (Device.DataType)((byte[])value).GetUInt32(0);
        }
        
        /// <summary>
        /// Returns a new processor on every call, and dataChanged is always true. Any code not
        /// listed falls back to RawDataProcessor.
        /// </summary>
        protected override object GetLocalDataProcessor(Device.DataType dataType, out Boolean dataChanged)
        {
            // An out parameter must be set before any return, so it is assigned once here for
            // every branch, the fallback included.
            dataChanged = true;
            // Each code appears in only one test, so the order of the tests does not change the
            // result. 0xFF_0000 yields a log processor built with the flags true and false.
            if (dataType == (Device.DataType)0xFF_0000)
                return new MyLogDataProcessor(true, false);
            if (dataType == (Device.DataType)0xFF_0001)
                return new X21BTWarriorDataProcessor();
            if (dataType == (Device.DataType)0xFF_0002)
                return new NORSAVIAOneWarriorControlDataProcessor();
            if (dataType == (Device.DataType)0xFF_0003)
                return new PPD42NSDataProcessor();
            if (dataType == (Device.DataType)0xFF_000C)
                return new NORSAVIAOneWarriorStateDataProcessor();
            if (dataType == (Device.DataType)0xFF_000D)
                return new EngineDataProcessor();
            if (dataType == (Device.DataType)0xFF_000E)
                return new NORSAVIAOneSecurityAndDiagDataProcessor();
            if (dataType == (Device.DataType)0xFF_0004)
                return new COTADataProcessor();
            // Every code not tested above, including one that a unit sends but UpdatableDataTypes
            // does not list, gets a RawDataProcessor built with true.
            return new RawDataProcessor(true);
        }

        /// <summary>
        /// Layout: byte 0 must be 0x55, and bytes 1-2 hold a UInt16 L in machine byte order
        /// (little-endian on x86). Version data starts at 3 + L. Exactly 6 bytes there give one
        /// version, exactly 12 give two; any other length returns null. E.g. L = 16 puts start at
        /// 19, so a 25-byte image holds one version and a 31-byte image holds two.
        /// </summary>
        protected override FWVersion GetFirmwareVersion(byte[] firmware)
        {
            // Rejecting lengths under 6 first means bytes 1 and 2 exist before ToUInt16 reads
            // them, so the offset read below stays inside the array.
            if (firmware.Length < 6)
                return null;

            if (firmware[0] != 0x55)
                return null;

            // start ranges from 3 (L = 0) to 65538 (L = 65535). The sum is done in int, so start +
            // 12 cannot overflow.
            int start = 3 + BitConverter.ToUInt16(firmware, 1);

            // If fewer than six bytes follow start, there is no complete record. For example, L =
            // 16 with a 24-byte image gives start 19, and 25 > 24 returns null.
            if ((start + 6) > firmware.Length)
                return null;

            // With exactly one record, the record ends at the last byte of the image.
            if ((start + 6) == firmware.Length)
            {
                // In the one-record form, byte start+4 goes to the fourth argument and byte
                // start+3 to the last, unlike the two-record form below.
                return new FWVersion(BitConverter.ToUInt16(firmware, start), firmware[start+2], 0, firmware[start + 4], 0, null, firmware[start + 3]);
            }

            // Any tail other than exactly 12 bytes returns null, for example 7 to 11 bytes after
            // start, or 13 and more.
            if ((start + 12) != firmware.Length)
                return null;

            FWVersion blVersion;
            FWVersion amVersion;

            // Each 6-byte record holds hard type (2 bytes), soft number, major and minor; the
            // sixth byte is not read.
            UInt16 blHardType = BitConverter.ToUInt16(firmware, start);
            // The first record, bytes start to start+5, becomes blVersion.
            byte blSoftNum = firmware[start + 2];
            byte blMajorVer = firmware[start + 3];
            byte blMinorVer = firmware[start + 4];
            blVersion = new FWVersion(blHardType, blSoftNum, blMajorVer, blMinorVer, 0, null, 0);

            // The second record begins six bytes later, at start+6, and is read field by field in
            // the same way as the first.
            UInt16 amHardType = BitConverter.ToUInt16(firmware, start + 6);
            byte amSoftNum = firmware[start + 8];
            byte amMajorVer = firmware[start + 9];
            byte amMinorVer = firmware[start + 10];
            amVersion = new FWVersion(amHardType, amSoftNum, amMajorVer, amMinorVer, 0, null, 0);

            // The two records are combined into one FWVersion. Both were built with 0 as the last
            // argument, unlike the one-record form.
            return new FWVersion(blVersion, amVersion);
        }

        /// <summary>
        /// A new one-element array is made on each call, so a caller that changes it does not
        /// affect later calls.
        /// </summary>
        public override string[] SettingsFileName { get { return new string[] { "DeviceSettingsX21BT.xml" }; } }
    }

    /// <summary>
    /// X21TM model: defines server address settings and four service panels.
    /// </summary>
    public class X21TM_Device : X21Device
    {
        /// <summary>
        /// Identifies this class as the X21TM model.
        /// </summary>
        public override Device.DeviceType Type { get { return Device.DeviceType.X21TM; } }

        /// <summary>
        /// The Wln and Tracker name prefixes get their own "NA" handling in X21Settings.EqualsTo.
        /// </summary>
        PropertyGridSetting[] x21AdditionalSettings = new PropertyGridSetting[]
        {
            new PropertyGridSetting("Main.WlnServerURL", typeof(string),         "203.0.113.4", "UITitle", "Wialon", "Server URL", "Device"),
            new PropertyGridSetting("Main.TrackerServerURL", typeof(string),     "203.0.113.5", "UITitle", "Central server", "Server URL", "Device"),
        };
        /// <summary>
        /// Returns this model's two server address settings. The array itself is returned, not a
        /// copy.
        /// </summary>
        protected override PropertyGridSetting[] ModelSettings { get { return x21AdditionalSettings; } }

        /// <summary>
        /// These codes differ from X21BT's: here Control is 0xFF_0004, which X21BT gives to COTA.
        /// </summary>
        public override void CreateServicePanel(DeviceService service)
        {
            // Here Control is decoded by X21TM_ControlDataProcessor. All four panels share
            // X21TM_ServiceControl_State, which adds the module control tab.
            service.CreateUnopenableService("Control", 0xFF_0004, 0x00_00FF, false, typeof(X21TM_ServiceControl_State), Device.Priority.High);
            service.CreateUnopenableService("X21State", 0xFF_000F, 0x4F_FF7B, true, typeof(X21TM_ServiceControl_State), Device.Priority.High);
            // Anomalies is the only panel in this model with false as the fourth argument and
            // Priority.Low, as Engine is in X21BT.
            service.CreateUnopenableService("Anomalies", 0xFF_0010, 0x00, false, typeof(X21TM_ServiceControl_State), Device.Priority.Low);
            // X21Params keeps the code 0xFF_0001, but in this model it is decoded by
            // X21TMDataProcessor.
            service.CreateUnopenableService("X21Params", 0xFF_0001, 0x00_0000, true, typeof(X21TM_ServiceControl_State), Device.Priority.High);
        }

        public override Device.DataType[] UpdatableDataTypes
        {
            // Five codes: the four panel codes plus 0xFF_0000, which has no panel and goes to the
            // log processor.
            get { return new Device.DataType[] {(Device.DataType)0xFF_0004, (Device.DataType)0xFF_000F, (Device.DataType)0xFF_0010, (Device.DataType)0xFF_0001, (Device.DataType)0xFF_0000 }; }
        }

        /// <summary>
        /// Same as X21BT: the code comes from the packet's leading bytes.
        /// </summary>
        public override Device.DataType DetermineDataType(object value)
        {
            // value must be a byte[], or the cast throws InvalidCastException.
            return (Device.DataType)((byte[])value).GetUInt32(0);
        }

        /// <summary>
        /// As in X21BT, a new processor is created on every call.
        /// </summary>
        protected override object GetLocalDataProcessor(Device.DataType dataType, out Boolean dataChanged)
        {
            // Always true, and set before any return because it is an out parameter.
            dataChanged = true;
            if (dataType == (Device.DataType)0xFF_0000)
                return new MyLogDataProcessor(true, false);
            if (dataType == (Device.DataType)0xFF_0001)
                return new X21TMDataProcessor();
            if (dataType == (Device.DataType)0xFF_0004)
                return new X21TM_ControlDataProcessor();
            if (dataType == (Device.DataType)0xFF_000F)
                return new X21TM_StateDataProcessor();
            if (dataType == (Device.DataType)0xFF_0010)
                return new X21TM_SecurityAndDiagDataProcessor();
            // Codes that only X21BT handles, such as 0xFF_000D or 0xFF_0003, fall through to
            // RawDataProcessor here.
            return new RawDataProcessor(true);
        }

        /// <summary>
        /// Same layout and checks as X21BT_Device.GetFirmwareVersion; the three copies must be
        /// changed together.
        /// </summary>
        protected override FWVersion GetFirmwareVersion(byte[] firmware)
        {
            if (firmware.Length < 6)
                return null;

            if (firmware[0] != 0x55)
                return null;

            // For L = 0, start is 3, so a 9-byte image holds one record and a 15-byte image holds
            // two.
            int start = 3 + BitConverter.ToUInt16(firmware, 1);

            // Also with L = 0, an image of 6 to 8 bytes passes the length check above but fails
            // here.
            if ((start + 6) > firmware.Length)
                return null;

            if ((start + 6) == firmware.Length)
            {
                // The single record puts byte start+4 fourth and byte start+3 last, the same
                // mapping as X21BT.
                return new FWVersion(BitConverter.ToUInt16(firmware, start), firmware[start + 2], 0, firmware[start + 4], 0, null, firmware[start + 3]);
            }

            // With L = 0, images of 10 to 14 bytes, or longer than 15, return null.
            if ((start + 12) != firmware.Length)
                return null;

            FWVersion blVersion;
            FWVersion amVersion;

            UInt16 blHardType = BitConverter.ToUInt16(firmware, start);
            byte blSoftNum = firmware[start + 2];
            byte blMajorVer = firmware[start + 3];
            byte blMinorVer = firmware[start + 4];
            blVersion = new FWVersion(blHardType, blSoftNum, blMajorVer, blMinorVer, 0, null, 0);

            // The second record mirrors the first, six bytes further on.
            UInt16 amHardType = BitConverter.ToUInt16(firmware, start + 6);
            byte amSoftNum = firmware[start + 8];
            byte amMajorVer = firmware[start + 9];
            byte amMinorVer = firmware[start + 10];
            amVersion = new FWVersion(amHardType, amSoftNum, amMajorVer, amMinorVer, 0, null, 0);

            // Both records are returned together, as one combined FWVersion.
            return new FWVersion(blVersion, amVersion);
        }

        /// <summary>
        /// Each model names its own XML file; this model uses DeviceSettingsX21TM.xml.
        /// </summary>
        public override string[] SettingsFileName { get { return new string[] { "DeviceSettingsX21TM.xml" }; } }
    }

    /// <summary>
    /// X21NG model: adds no settings of its own and defines four service panels.
    /// </summary>
    public class X21NG_Device : X21Device
    {
        /// <summary>
        /// Identifies this class as the X21NG model.
        /// </summary>
        public override Device.DeviceType Type { get { return Device.DeviceType.X21NG; } }

        /// <summary>
        /// An empty array, so this model adds no settings of its own.
        /// </summary>
        PropertyGridSetting[] x21AdditionalSettings = new PropertyGridSetting[]
        {
        };
        /// <summary>
        /// With the empty array, ModelSettings contributes no entries.
        /// </summary>
        protected override PropertyGridSetting[] ModelSettings { get { return x21AdditionalSettings; } }

        public override void CreateServicePanel(DeviceService service)
        {
            // Unlike the other models, Control here passes true as the fourth argument.
            service.CreateUnopenableService("Control", 0xFF_0007, 0x78_000F, true, typeof(X21NG_ServiceControl_State), Device.Priority.High);
            // X21State is decoded by X21NG_StateDataProcessor. All four panels share
            // X21NG_ServiceControl_State.
            service.CreateUnopenableService("X21State", 0xFF_0008, 0x78_FF78, true, typeof(X21NG_ServiceControl_State), Device.Priority.High);
            // Anomalies is the only panel in this model with false as the fourth argument and
            // Priority.Low.
            service.CreateUnopenableService("Anomalies", 0xFF_0009, 0x00, false, typeof(X21NG_ServiceControl_State), Device.Priority.Low);
            // X21Params again uses 0xFF_0001, decoded here by X21NGDataProcessor.
            service.CreateUnopenableService("X21Params", 0xFF_0001, 0x00_0000, true, typeof(X21NG_ServiceControl_State), Device.Priority.High);
        }

        public override Device.DataType[] UpdatableDataTypes
        {
            // The three panel codes 0xFF_0007 to 0xFF_0009, then 0xFF_0001 and 0xFF_0000. Each
            // code has a branch in GetLocalDataProcessor.
            get { return new Device.DataType[] { (Device.DataType)0xFF_0007, (Device.DataType)0xFF_0008, (Device.DataType)0xFF_0009, (Device.DataType)0xFF_0001, (Device.DataType)0xFF_0000 }; }
        }

        public override Device.DataType DetermineDataType(object value)
        {
            // The code is the UInt32 at offset 0. value must be a byte[], or the cast throws.
            return (Device.DataType)((byte[])value).GetUInt32(0);
        }

        protected override object GetLocalDataProcessor(Device.DataType dataType, out Boolean dataChanged)
        {
            // Always true; every call returns a new processor.
            dataChanged = true;
            if (dataType == (Device.DataType)0xFF_0000)
                return new MyLogDataProcessor(true, false);
            if (dataType == (Device.DataType)0xFF_0001)
                return new X21NGDataProcessor();
            if (dataType == (Device.DataType)0xFF_0007)
                return new X21NG_ControlDataProcessor();
            if (dataType == (Device.DataType)0xFF_0008)
                return new X21NG_StateDataProcessor();
            if (dataType == (Device.DataType)0xFF_0009)
                return new X21NG_SecurityAndDiagDataProcessor();
            // Codes that belong to the other models, such as 0xFF_0004 or 0xFF_000F, get a
            // RawDataProcessor here.
            return new RawDataProcessor(true);
        }

        /// <summary>
        /// Same layout and checks as X21BT_Device.GetFirmwareVersion; the three copies must be
        /// changed together.
        /// </summary>
        protected override FWVersion GetFirmwareVersion(byte[] firmware)
        {
            if (firmware.Length < 6)
                return null;

            if (firmware[0] != 0x55)
                return null;

            // As an example, L = 2 gives start 5, so one record needs an 11-byte image and two
            // records need 17 bytes.
            int start = 3 + BitConverter.ToUInt16(firmware, 1);

            if ((start + 6) > firmware.Length)
                return null;

            if ((start + 6) == firmware.Length)
            {
                // Exactly one record: the hard type, the soft number and the bytes at start+4 and
                // start+3 go to the first, second, fourth and last arguments.
                return new FWVersion(BitConverter.ToUInt16(firmware, start), firmware[start + 2], 0, firmware[start + 4], 0, null, firmware[start + 3]);
            }

            // Still with L = 2, a 12- to 16-byte image, or one over 17 bytes, returns null.
            if ((start + 12) != firmware.Length)
                return null;

            FWVersion blVersion;
            FWVersion amVersion;

            UInt16 blHardType = BitConverter.ToUInt16(firmware, start);
            byte blSoftNum = firmware[start + 2];
            byte blMajorVer = firmware[start + 3];
            byte blMinorVer = firmware[start + 4];
            blVersion = new FWVersion(blHardType, blSoftNum, blMajorVer, blMinorVer, 0, null, 0);

            UInt16 amHardType = BitConverter.ToUInt16(firmware, start + 6);
            byte amSoftNum = firmware[start + 8];
            byte amMajorVer = firmware[start + 9];
            byte amMinorVer = firmware[start + 10];
            amVersion = new FWVersion(amHardType, amSoftNum, amMajorVer, amMinorVer, 0, null, 0);

            // Both records are combined into one FWVersion, whose first part is read at start and
            // second part at start+6.
            return new FWVersion(blVersion, amVersion);
        }

        /// <summary>
        /// This model's settings are read from DeviceSettingsX21NG.xml.
        /// </summary>
        public override string[] SettingsFileName { get { return new string[] { "DeviceSettingsX21NG.xml" }; } }
    }
}
