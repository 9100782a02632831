// Stand-in for HidLibrary (HID devices through Windows' hid.dll), which no registry serves. It holds
// the members X21HIDExchange and the X21 provider call, backed by simulated X21 units: one unit
// per model (X21BT, X21TM, X21NG) can be attached, by SimulatedX21Unit.Attach or, for a run of the
// program, by the variable MELRELOR_X21 (e.g. "X21TM,X21NG") read at the first look for devices.
// A unit reads the frames of X21Tools' layout from the output reports and answers each in 64-byte
// input reports, computing the answer from the request and what it holds; what it is told to do
// it records in its log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HidLibrary
{
    public delegate void ReadReportCallback(HidReport report);

    public class HidReport
    {
        public HidReport(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate()
        {
            return SimulatedX21Unit.Attached.Select(x => x.Hid);
        }
    }

    public class HidDevice
    {
        readonly SimulatedX21Unit unit;
        readonly List<byte> request = new List<byte>();
        readonly Queue<byte[]> reports = new Queue<byte[]>();
        ReadReportCallback readCallback;
        bool delivering;

        internal HidDevice(SimulatedX21Unit unit)
        {
            this.unit = unit;
        }

        public bool IsConnected
        {
            get { return SimulatedX21Unit.Attached.Contains(unit); }
        }

        /// <summary>
        /// The next input report goes to callback. Reports are handed on one at a time, so a
        /// callback that asks for the next one first still gets them in order.
        /// </summary>
        public void ReadReport(ReadReportCallback callback)
        {
            readCallback = callback;
            Deliver();
        }

        void Deliver()
        {
            if (delivering)
                return;
            delivering = true;
            while (readCallback != null && reports.Count > 0)
            {
                ReadReportCallback next = readCallback;
                readCallback = null;
                next(new HidReport(reports.Dequeue()));
            }
            delivering = false;
        }

        /// <summary>
        /// An output report: report ID 0, 01 00, the byte count + 2, then the bytes of the frames.
        /// </summary>
        public bool Write(byte[] data)
        {
            if (!IsConnected || data.Length != 65)
                return false;
            request.AddRange(data.Skip(4).Take(data[3] - 2));
            while (request.Count > 0)
            {
                if (request[0] != MelreLor.X21Tools.PREFIX_BYTE)
                {
                    request.RemoveAt(0);
                    continue;
                }
                int frameLength = MelreLor.X21Tools.PacketLength(request);
                if (frameLength == 0 || request.Count < frameLength)
                    break;
                int start = request[2] < 0xFF ? 3 : 5;
                int length = frameLength - start - (frameLength > start ? 4 : 0);
                byte type = request[1];
                byte[] payload = request.Skip(start).Take(length).ToArray();
                bool valid = length == 0 || BitConverter.ToUInt32(request.ToArray(), start + length) == MelreLor.X21Tools.CRC32(payload, 0, length);
                request.RemoveRange(0, frameLength);
                byte answerType = 0;
                byte[] answer = valid ? unit.Answer(type, payload, out answerType) : null;
                if (answer != null)
                    Send(answerType, answer);
            }
            Deliver();
            return true;
        }

        void Send(byte type, byte[] payload)
        {
            byte[] frame = MelreLor.X21Tools.AssemblePacket((MelreLor.X21USBExchange.MessageType)type, payload);
            for (int i = 0; i < frame.Length; i += 64)
                reports.Enqueue(frame.Skip(i).Concat(new byte[64]).Take(64).ToArray());
        }
    }

    /// <summary>
    /// A simulated X21 unit: its identity, version records, settings text, the images committed to
    /// it by their begin type (0xC3 firmware, 0xC4 wave, 0xC5 settings, 0xC7 rescue firmware), its
    /// GSM modem image, restarts and diagnostic mode; its supply, outputs, last command, the car's
    /// CAN bus speed, and its log.
    /// </summary>
    public class SimulatedX21Unit
    {
        static readonly List<SimulatedX21Unit> attached = new List<SimulatedX21Unit>();
        const int MaxImageLength = 2 * 1024 * 1024;
        const int TotalMemoryMB = 1024;

        static SimulatedX21Unit()
        {
            foreach (string model in (Environment.GetEnvironmentVariable("MELRELOR_X21") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Attach(model.Trim());
        }

        public static SimulatedX21Unit[] Attached
        {
            get { lock (attached) return attached.ToArray(); }
        }

        /// <summary>Attaches a new unit of the model in place of one attached before.</summary>
        public static SimulatedX21Unit Attach(string model)
        {
            SimulatedX21Unit unit = new SimulatedX21Unit(model);
            lock (attached)
            {
                attached.RemoveAll(x => x.Model == model);
                attached.Add(unit);
            }
            return unit;
        }

        public void Detach()
        {
            lock (attached)
                attached.Remove(this);
        }

        public readonly string Model;
        public readonly string Serial;
        public readonly byte[] Uid;
        public readonly string Imei;
        public readonly string Imsi;
        public const string DefaultSettings = "Main.Version=1.3a\nMain.APN=internet\nMain.ReportInterval=60\nMain.CANSpeed=500\nMain.Siren=True\n";
        public string Settings = DefaultSettings;
        /// <summary>Bootloader then application: UInt16 hardware type, software number, major, minor, 0.</summary>
        public byte[] Version;
        public readonly Dictionary<byte, byte[]> Images = new Dictionary<byte, byte[]>();
        public byte[] GsmImage;
        public int Restarts;
        public bool DiagnosticMode;
        public double Voltage = 12.6;
        public uint Outputs;
        public int Command;
        public int CarCanSpeed = 500;
        public readonly List<string> Log = new List<string>();
        public int TestCalls;
        public int GpsResets;
        byte activeStatus = 1;
        string gsmModemTest;
        byte[] logSession;
        readonly DateTime attachedAt = DateTime.Now;
        internal readonly HidDevice Hid;
        byte pendingType;
        byte[] pending;

        SimulatedX21Unit(string model)
        {
            int index = Array.IndexOf(new[] { "X21BT", "X21TM", "X21NG" }, model) + 1;
            Model = model;
            Serial = model + "-0100";
            Uid = Encoding.ASCII.GetBytes(model + "UID");
            Imei = "35693803564380" + index;
            Imsi = "52003123456789" + index;
            Version = new byte[] { (byte)(0x20 + index), 0x00, 1, 1, 0, 0, (byte)(0x20 + index), 0x00, 2, 3, 2, 0 };
            Hid = new HidDevice(this);
        }

        /// <summary>
        /// The answer to a request, of the request's type (a GSM data fragment is acknowledged with
        /// 0x68); null for a request the unit does not know. Answers that carry data start with the
        /// unit's 8-byte ID.
        /// </summary>
        internal byte[] Answer(byte type, byte[] request, out byte answerType)
        {
            answerType = type;
            switch (type)
            {
                case 0x0A: // device ID: its properties, by the names Device.Properties reads
                    int freeMB = TotalMemoryMB - Images.Values.Sum(x => x.Length) / (1024 * 1024);
                    return WithId(Encoding.UTF8.GetBytes("Serial Number=" + Serial + "\nESN=A0000" + Imei + "\nMSISDN=" + Imsi
                        + "\nSIM=Ready\nTotal Memory=" + TotalMemoryMB + " MB\nAvailable Memory=" + freeMB + " MB"));
                case 0x0E: // version: 0x55, UInt16 0, then the version records
                    return WithId(new byte[] { 0x55, 0, 0 }.Concat(Version).ToArray());
                case 0xC8: // settings, or those named in the request (DefaultSettings): one blob of type 1
                    byte[] text = Encoding.UTF8.GetBytes(Encoding.ASCII.GetString(request) == "DefaultSettings" ? DefaultSettings : Settings);
                    return WithId(BitConverter.GetBytes((ushort)1).Concat(BitConverter.GetBytes((uint)text.Length)).Concat(text).ToArray());
                case 0x12: // status: a "name=value" line for each value
                    return WithId(Encoding.UTF8.GetBytes(string.Concat(new Dictionary<string, object>
                    {
                        { "SoftwareVersion", Version[9] + "." + Version[10] }, { "PowerSupplyVoltage", Voltage.ToString("0.0 V", System.Globalization.CultureInfo.InvariantCulture) },
                        { "BackupBatteryCharge", "95 %" }, { "PartLifeStatus", "OK" }, { "ScanCounters", (int)(DateTime.Now - attachedAt).TotalSeconds * 10 },
                        { "InterfaceStatus", "CAN " + CanSpeed + " kbit/s" }, { "Clock", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "GSMConnectionQuality", 0 },
                        { "DiagnosticMode", DiagnosticMode ? 1 : 0 }, { "Outputs", "0x" + Outputs.ToString("X4") }, { "Command", Command }, { "Restarts", Restarts },
                        { "TestCalls", TestCalls }, { "GpsResets", GpsResets },
                    }.Select(x => x.Key + "=" + x.Value + "\n"))));
                case 0x16: // status of the type asked for: the status shown (for ActualCondition), active, text
                    return WithId(new byte[] { request[0] == 1 ? activeStatus : request[0], 1 }.Concat(Encoding.UTF8.GetBytes(request[0] == 2 ? gsmModemTest ?? "-" : "")).ToArray());
                case 0x14: // exec: control data entries (key, UInt16 length, bytes): 0 the status shown,
                           // 1 a command (Int32; 255 restarts), 2 the outputs (a bit each); it comes back as done
                    for (int entry = 0; entry + 3 <= request.Length; entry += 3 + BitConverter.ToUInt16(request, entry + 1))
                        if (request[entry] == 0)
                            activeStatus = request[entry + 3];
                        else if (request[entry] == 1 && (Command = BitConverter.ToInt32(request, entry + 3)) != 0)
                        {
                            Restarts += Command == 255 ? 1 : 0;
                            Record("command " + Command);
                        }
                        else if (request[entry] == 2 && Outputs != BitConverter.ToUInt32(request, entry + 3))
                            Record("outputs 0x" + (Outputs = BitConverter.ToUInt32(request, entry + 3)).ToString("X4"));
                    return request;
                case 0x96: // a command of its own, as text: its answer
                    string command = Encoding.ASCII.GetString(request);
                    Record(command);
                    switch (command.Split(' ')[0])
                    {
                        case "StatusView": activeStatus = 0; return Encoding.ASCII.GetBytes("OK");
                        case "GsmModemTest": gsmModemTest = "OK, IMSI " + Imsi; return Encoding.ASCII.GetBytes("OK");
                        case "GpsReset": GpsResets++; return Encoding.ASCII.GetBytes("OK");
                        case "ClearLog": Log.Clear(); return Encoding.ASCII.GetBytes("OK");
                        case "TestCall": TestCalls++; return Encoding.ASCII.GetBytes("OK");
                        case "CanSpeedSearch": return Encoding.ASCII.GetBytes(CarCanSpeed + " kbit/s");
                        case "CanTest": return Encoding.ASCII.GetBytes(CanSpeed == CarCanSpeed.ToString() ? "OK: 7E8 03 41 0D 00" : "No answer at " + CanSpeed + " kbit/s");
                        default: return null;
                    }
                case 0x00: // log session: prepare (the log as text), a range of 1024 bytes by UInt16 index, finish
                    logSession = Encoding.UTF8.GetBytes(string.Concat(Log.Select(x => x + "\n")));
                    return new byte[0];
                case 0x10:
                    return (logSession ?? new byte[0]).Skip(BitConverter.ToUInt16(request, 0) * 1024).Take(1024).ToArray();
                case 0x02:
                    logSession = null;
                    return new byte[0];
                case 0xC3:
                case 0xC4:
                case 0xC5:
                case 0xC7: // begin: UInt32 length; 0 at 8 of the answer accepts it
                    uint total = BitConverter.ToUInt32(request, 0);
                    if (total > MaxImageLength)
                        return WithId(BitConverter.GetBytes(1u));
                    pendingType = type;
                    pending = new byte[total];
                    return WithId(BitConverter.GetBytes(0u));
                case 0xC0: // fragment: UInt32 offset, UInt16 length, bytes; the header comes back once stored
                    uint offset = BitConverter.ToUInt32(request, 0);
                    int length = BitConverter.ToUInt16(request, 4);
                    if (pendingType == 0)
                        pending = new byte[offset + length];
                    if (offset + length > pending.Length || request.Length != 6 + length)
                        return new byte[0];
                    Array.Copy(request, 6, pending, offset, length);
                    return request.Take(6).ToArray();
                case 0xBE: // commit: UInt32 length, UInt32 CRC32; the image is kept only when both match
                    byte[] image = pending;
                    byte kind = pendingType != 0 ? pendingType : IsSettings(image) ? (byte)0xC5 : (byte)0xC3;
                    pending = null;
                    pendingType = 0;
                    if (image == null || image.Length != BitConverter.ToUInt32(request, 0) || MelreLor.X21Tools.CRC32(image, 0, image.Length) != BitConverter.ToUInt32(request, 4))
                        return new byte[] { 1 };
                    Images[kind] = image;
                    if (kind == 0xC5)
                        Settings = Encoding.UTF8.GetString(image, 6, image.Length - 6);
                    if (kind == 0xC3 && image[0] == 0x55 && image.Length == 3 + BitConverter.ToUInt16(image, 1) + 12)
                        Version = image.Skip(image.Length - 12).ToArray();
                    return new byte[] { 0 };
                case 0x0F: // restart
                    Record("restart");
                    Restarts++;
                    DiagnosticMode = false;
                    return new byte[0];
                case 0x64:
                    DiagnosticMode = true;
                    return new byte[0];
                case 0x65: // GSM start: UInt32 image length; the answer is text after a 0 (accepted) or 1
                    uint gsmLength = BitConverter.ToUInt32(request, 0);
                    GsmImage = gsmLength > MaxImageLength ? null : new byte[gsmLength];
                    return Encoding.ASCII.GetBytes(GsmImage != null ? "\0READY" : "\u0001TOO LARGE");
                case 0x67: // GSM data: [frame number] UInt16 index (KB), UInt16 length, bytes
                    answerType = 0x68;
                    int at = BitConverter.ToUInt16(request, 2) + 4 == request.Length ? 0 : 1;
                    int index = BitConverter.ToUInt16(request, at), count = BitConverter.ToUInt16(request, at + 2);
                    if (GsmImage == null || index * 1024 + count > GsmImage.Length || at + 4 + count != request.Length)
                        return new byte[] { 1 };
                    Array.Copy(request, at + 4, GsmImage, index * 1024, count);
                    return new byte[] { 0 };
                default:
                    return null;
            }
        }

        /// <summary>The CAN speed its settings give it.</summary>
        string CanSpeed
        {
            get { return Settings.Split('\n').Select(x => x.Split('=')).Where(x => x[0] == "Main.CANSpeed").Select(x => x[1]).FirstOrDefault(); }
        }

        void Record(string text)
        {
            Log.Add(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }

        byte[] WithId(byte[] data)
        {
            return Uid.Concat(data).ToArray();
        }

        /// <summary>A settings image is one blob (UInt16 type, UInt32 length, bytes) that fills it.</summary>
        static bool IsSettings(byte[] image)
        {
            return image != null && image.Length >= 6 && BitConverter.ToUInt32(image, 2) == image.Length - 6;
        }
    }
}
