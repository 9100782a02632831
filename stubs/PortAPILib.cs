// Stand-in for the vendor COM library PortAPILib (not served by any registry; it needs COM, Windows
// and the module's USB driver): its CoSiDevice, the USB link to an ESM module, with the members
// USBDeviceProvider_ESM calls. Behind every link is one simulated ESM module, kept for the whole
// process so that what is written to it stays. It holds a 4 KB flash, its firmware version, build
// index, GUID and outputs, and answers the command words the provider sends:
//   0x000A  firmware version: the 11-byte ID, major, minor, day, month, year
//   0x000E  build index (1 byte);  0x0025  GUID (16 bytes)
//   0x00D0  licence info: 0x80 (no signature: the module holds no licence file), the file's
//           header (16 zero bytes) and the GUID
//   0x00D1  a licence request (3 bytes, then the file) is refused, never taken (see LicenseRequest)
//   0xE160 + address  reads 256 bytes of flash from address (the address wraps at 4 KB)
//   0x0520 + address  writes the frame's bytes to flash from address, as far as the flash goes,
//                     and answers with the 128 bytes that are there then
//   0x0008  a frame for the main buffer: a status request (0x0A, size, ..., then the XOR of those
//           13 bytes) does the command of its index word (128 clear: forgets the learnt RPM and
//           the alarm sources; 129 learn RPM: learning, learnt by the next request; 130 reboot)
//           and switches the outputs to its value word; a stop frame (5, impulse, condition,
//           its extension) records the condition as the last stop, and with a zero impulse
//           reboots the module (outputs off). Both are answered with the status: the words
//           TachoLearnState, LockState, ImmoState, AlarmSource, LastStopRunningCondition and
//           Outputs, low byte first
// A reply is read with ReceiveData on 0xE05A + offset, at most 64 bytes (one USB packet) a time.
// The module is plugged in while no file "esm.unplugged" is in the working directory: making or
// deleting that file plugs it out or in, which every link reports through OnOpenedDeviceRemoved or
// OnOpenedDeviceArrival. Setting Plugged moves the cable alone, with no report.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace PortAPILib
{
    public delegate void CoSiDeviceEventHandler(CoSiDevice siDevice);
    public delegate void UploadFirmwareEventHandler(double progress);

    public class CoSiDevice
    {
        public const string UnpluggedFile = "esm.unplugged";

        public static readonly byte[] Flash = new byte[4096];
        public static readonly byte[] FirmwareVersion = Encoding.ASCII.GetBytes("ESM________").Concat(new byte[] { 1, 5, 12, 4, 24 }).ToArray();
        public static readonly byte BuildIndex = 3;
        public static readonly byte[] GUID = new Guid("6f1c2a84-93d5-4e0b-a7c2-51e8d4b09a36").ToByteArray();
        public static ushort Outputs { get; private set; }
        public static ushort TachoLearnState { get; set; }
        public static ushort LockState { get; set; } = 0x2000;
        public static ushort ImmoState { get; set; } = 0x2000;
        public static ushort AlarmSource { get; set; } = 0x8010;
        public static ushort LastStopRunningCondition { get; set; } = 0x0040;
        public static int Boots { get; private set; }
        public static bool Plugged { get; set; } = true;

        static byte[] reply = new byte[0];
        static bool filePlugged = true;
        static event Action<bool> plugChanged;
        static readonly Timer plugTimer = new Timer(CheckPlug, null, 500, 500);

        static CoSiDevice()
        {
            // Set up for a car of ID 0x0101 (low byte first), two of its settings on.
            Flash[0] = 0x01;
            Flash[1] = 0x01;
            Flash[0x10] = 0x01;
            Flash[0x11] = 0x01;
            Flash[0x20] = 0x03; // in1_function
        }

        public CoSiDevice()
        {
            ObjectID = "ESM-0001";
            plugChanged += plugged => (plugged ? OnOpenedDeviceArrival : OnOpenedDeviceRemoved)?.Invoke(this);
        }

        public string ObjectID { get; private set; }

        public event CoSiDeviceEventHandler OnOpenedDeviceArrival;
        public event CoSiDeviceEventHandler OnOpenedDeviceRemoved;
        public event UploadFirmwareEventHandler OnUploadFirmware;

        /// <summary>0 when the module took the command; it then holds the reply.</summary>
        public int SendData(ushort cmdWord, byte[] data)
        {
            if (!Plugged)
                return -1;
            reply = Answer(cmdWord, data);
            return 0;
        }

        /// <summary>The number of reply bytes read from offset cmdWord - 0xE05A; 0 when none are left.</summary>
        public int ReceiveData(ushort cmdWord, byte[] data)
        {
            int offset = cmdWord - 0xE05A;
            if (!Plugged || offset < 0 || offset >= reply.Length)
                return 0;
            int length = Math.Min(Math.Min(data.Length, 64), reply.Length - offset);
            Array.Copy(reply, offset, data, 0, length);
            return length;
        }

        static byte[] Answer(ushort cmdWord, byte[] data)
        {
            if (cmdWord >= 0xE160 && cmdWord < 0xE160 + Flash.Length)
                return Enumerable.Range(cmdWord - 0xE160, 256).Select(i => Flash[i % Flash.Length]).ToArray();
            if (cmdWord >= 0x0520 && cmdWord < 0x0520 + Flash.Length)
            {
                int address = cmdWord - 0x0520;
                Array.Copy(data, 0, Flash, address, Math.Min(data.Length, Flash.Length - address));
                return Flash.Skip(address).Take(128).ToArray();
            }
            switch (cmdWord)
            {
                case 0x0A:
                    return FirmwareVersion;
                case 0x0E:
                    return new[] { BuildIndex };
                case 0x25:
                    return GUID;
                case 0xD0:
                    return new byte[] { 0x80 }.Concat(new byte[16]).Concat(GUID).ToArray();
                case 0xD1:
                    return new[] { LicenseRequest(data) };
                case 0x08:
                    if (data.Length == 7 && data[0] == 5)
                    {
                        LastStopRunningCondition = (ushort)(data[3] | data[4] << 8);
                        if ((data[1] | data[2]) == 0)
                            Reboot();
                        return Status();
                    }
                    if (data.Length > 13 && data[0] == 0x0A && data.Take(13).Aggregate((a, b) => (byte)(a ^ b)) == data[13])
                    {
                        if (TachoLearnState == 0x80)
                            TachoLearnState = 0xC0;
                        switch (data[9] | data[10] << 8)
                        {
                            case 128: TachoLearnState = AlarmSource = 0; break;
                            case 129: TachoLearnState = 0x80; break;
                            case 130: Reboot(); break;
                        }
                        Outputs = (ushort)(data[11] | data[12] << 8);
                        return Status();
                    }
                    break;
            }
            return new byte[0];
        }

        static byte[] Status()
        {
            return new[] { TachoLearnState, LockState, ImmoState, AlarmSource, LastStopRunningCondition, Outputs }.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
        }

        static void Reboot()
        {
            Boots++;
            Outputs = 0;
        }

        /// <summary>
        /// The refusal of a licence request: a file without the signature mark "PLS" is of the wrong
        /// type (0xFC), one whose header names another GUID is for another module (0xFA), and any
        /// other fails on the exchange key (0xF5), which the module does not hold.
        /// </summary>
        static byte LicenseRequest(byte[] data)
        {
            if (data.Length < 35 || Encoding.ASCII.GetString(data, 3, 3) != "PLS")
                return 0xFC;
            return data.Skip(19).Take(16).SequenceEqual(GUID) ? (byte)0xF5 : (byte)0xFA;
        }

        static void CheckPlug(object state)
        {
            bool plugged = !File.Exists(UnpluggedFile);
            if (plugged == filePlugged)
                return;
            filePlugged = Plugged = plugged;
            plugChanged?.Invoke(plugged);
        }
    }
}
