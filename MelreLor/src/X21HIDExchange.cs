using System;
using System.IO.Ports;
using HidLibrary;

namespace MelreLor
{
    /// <summary>
    /// Sends data as 65-byte HID reports and takes 64 bytes from each input report.
    /// </summary>
    public class X21HIDExchange : X21USBExchange
    {
        private HidDevice device;

        public override bool Connect(string name)
        {
            if (((tail == head) || ((head - tail - 1 + buffer.Length) % buffer.Length < 64)) && (sw.ElapsedMilliseconds > 5000))
            {
                head = tail = 0;
            }
            return true;
        }

        /// <summary>
        /// The next read is armed before this report is handled. Its 64 bytes go to OnByteReceived
        /// when set, otherwise into the ring buffer; a report the ring has no room for is dropped.
        /// </summary>
        private void OnReport(HidReport report)
        {
            if (device == null) return;
            if (!device.IsConnected) return;
            device.ReadReport(OnReport);
            if ((head - tail - 1 + buffer.Length) % buffer.Length >= 64)
            {
                if (OnByteReceived != null)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        OnByteReceived(report.Data[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < 64; i++)
                    {
                        buffer[tail++] = report.Data[i];
                        tail %= buffer.Length;
                    }
                }
            }
        }

        public override bool IsConnected()
        {
            return ((device != null) && device.IsConnected);
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// Byte 0 is report ID 0, then 01 00 and a length byte, then up to 61 payload bytes, the
        /// rest of the 65. The length is payload + 2, capped at 63; e.g. 100 bytes go as 61 (length
        /// 63) then 39 (length 41).
        /// </summary>
        public override void Write(byte[] data)
        {
            if ((device == null) || !device.IsConnected) 
                return;
            int i = 0;
            byte[] headerData = new byte[65];
            byte[] headerHID = new byte[] {0x01, 0x00, 0x18};

            while (data.Length > 0)
            {
                headerHID[2] = (byte)((data.Length < 61) ? (data.Length + 2) : 63);

                headerData[0] = 0x00;
                Array.Copy(headerHID, 0, headerData, 1, 3);
                if (data.Length <= 61)
                {
                    Array.Copy(data, 0, headerData, 4, data.Length);
                    data = new byte[0];
                }
                else
                {
                    Array.Copy(data, 0, headerData, 4, 61);
                    Array.Copy(data, 61, data, 0, data.Length - 61);
                    Array.Resize(ref data, data.Length - 61);
                }

                // If one report fails to write, the rest of the data is not sent.
                if (!device.Write(headerData))
                    return;

                i++;
                // Pauses 3 ms after every 8 reports.
                if (i >= 8)
                {
                    i = 0;
                    System.Threading.Thread.Sleep(3);
                }
            }
        }

        /// <summary>
        /// The sender becomes the device and its read loop starts; a sender that is not a HidDevice
        /// makes the cast throw.
        /// </summary>
        public void hidEventCacher(object sender, EventArgs e)
        {
            this.device = (HidDevice)sender;

            this.device.ReadReport(OnReport);
        }
    }
}
