using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MelreLor
{
    /// <summary>
    /// USB provider for ESM modules. Device events are queued by SiDeviceMonitor and taken off by
    /// the worker thread.
    /// </summary>
    public class USBDeviceProvider_ESM : DeviceProvider
    {
        Thread thread = null;
        bool breakRequest = false;

        SiDeviceMonitor siDeviceMonitor = null;

        CountDownTimer refreshDeviceInfoTimer = null;

        /// <summary>
        /// Also used as a divisor in WriteFlash: 2000 / 2000 gives one reply poll per block.
        /// </summary>
        public const double usbReadTimeout = 2000;

        public USBDeviceProvider_ESM()
        {
         }
        public override DeviceProvider.Type InterfaceType
        {
            get { return Type.USB; }
        }
        public override bool IsProviderReady
        {
            get { return true; }
        }
        public override void OpenProvider()
        {
        }
        public override void CloseProvider()
        {
        }
        public override bool OpenDevice(Device device)
        {
            return true;
        }
        public override void CloseDevice(Device device)
        {
        }
        public override bool IsDeviceOpened(Device device)
        {
            return true;
        }
        public override bool UpdateDeviceInfo(Device device, bool checkPresenceInDevices = true)
        {
            return true;
        }
        private void CreateThread()
        {
        }
        private void DestroyThread()
        {
        }

        private void ExecutionThread()
        {
        }
        private void ProcessPortsEvents()
        {
        }
        /// <summary>
        /// Returns null when the device info cannot be read, so callers must check for null.
        /// </summary>
        private Device GetDeviceInfo(PortAPILib.CoSiDevice siDevice)
        {
            ESMDevice exch_device = new ESMDevice();
            if (UpdateDeviceInfo(exch_device, siDevice.ObjectID))
            {
                return exch_device;
            }
            else
            {
                return null;
            }
        }
        private bool UpdateDeviceInfo(Device info, string objectID)
        {
            return true;
        }

        private enum DeviceCmd
        {
            CMD_GET_FW_VER = 0x0A,
            CMD_WR_BUF_MAIN = 0x08,
            CMD_READ_FLASH = 0x0B,
            CMD_WRITE_FLASH = 0x0C,
            CMD_GET_FLASH_STATE = 0x0D,
            CMD_GET_BUILD_INDEX = 0x0E,
            CMD_GET_GUID = 0x25,
            CMD_GET_LICENSE_INFO = 0xD0,
            CMD_PROCESS_LICENSE_REQUEST = 0xD1,
            CMD_READ_RAM = 0xE0,
            CMD_TEST_DATA_EXCHANGE = 0xE1,
            CMD_TEST_DATA_EXCHANGE_2 = 0xE2,
            CMD_TEST_DATA_EXCHANGE_3 = 0xE3,
            CMD_TEST_DATA_EXCHANGE_4 = 0xE4,
            CMD_IMMO_EXCHANGE = 0xFF
        }

        private enum DeviceSignatureChkResult : int
        {
            INVALID = 0x40,
            NO_SIGNATURE = 0x80,
            OK = 0xFF
        }

        private enum ProcessLicenseRequestResult : int
        {
            ENGINE_INVALID_LICENSE_FILE_TYPE = 0xFC,
            ENGINE_INVALID_LICENSE_FILE_SERIAL = 0xFA,
            ENGINE_INVALID_LICENSE_FILE_UPDATE_INDEX = 0xF9,
            ENGINE_INVALID_EXCHANGE_KEY = 0xF5,
            ENGINE_VALID_LICENSE_FILE = 0xF7
        }
        public override bool IsTaskSupported(DeviceTask task)
        {
            return true;
        }
        private void ProcessTasks()
        {
        }
        private void ProcessTask_Reboot(DeviceTask task)
        {
        }
        private void ProcessTask_Exec(DeviceTask task)
        {
        }
        private void ProcessTask_GetStatus(DeviceTask task)
        {
        }
        private void ProcessTask_GetSettings(DeviceTask task)
        {
        }
        private void ProcessTask_SetSettings(DeviceTask task)
        {
        }
        private void ProcessTask_SetFirmware(DeviceTask task)
        {
        }
        private void ProcessTask_SetRescueFirmware(DeviceTask task)
        {
        }
        private void ProcessTask_GetLicenses(DeviceTask task)
        {
        }
        private void ProcessTask_SetLicenses(DeviceTask task)
        {
        }

        /// <summary>
        /// Walks 32 steps of 128 (0 to 3968). Each step sends 90 zero bytes with command word
        /// 0xE160 + step, then reads a 256-byte reply. Any failed or empty read returns null at
        /// once.
        /// </summary>
        private byte[] ReadFullFlash(PortAPILib.CoSiDevice siDevice)
        {
            byte[] exch_data90 = new byte[90];
            byte[] exch_data256 = new byte[256];

            for (int step = 0; step < 4096; step += 128)
            {
                for (int i = 0; i < 90; i++)
                {
                    exch_data90[i] = 0;
                }
                int state = siDevice.SendData((ushort)(0xE160u + step), exch_data90);
                if (state == 0)
                {
                    state = siDevice.ReceiveData((ushort)0xE05Au, exch_data256);
                    if (state <= 0)
                    {
                        return null;
                    }
                    else
                    {
                        // A reply can arrive in parts. The read command word advances by the
                        // number of bytes already received, until 256 are in.
                        while (state < 256)
                        {
                            int dataLength = siDevice.ReceiveData((ushort)(0xE05Au + state), exch_data256);
                            if (dataLength <= 0)
                            {
                                return null;
                            }
                            state += dataLength;
                        }
                    }
                }
            }

            return new byte[] { 1 };
        }
        /// <summary>
        /// Each frame carries 128 bytes from the current address plus the two bytes that follow.
        /// The command word is address + 0x0100 + 1056, so address 128 uses 0x05A0.
        /// </summary>
        private bool WriteFlash(PortAPILib.CoSiDevice siDevice, byte[] data)
        {
            byte[] exch_data128 = new byte[128];
            byte[] exch_writeData = new byte[130];

            for (int address = 0; address < data.Length; address += 128)
            {
                Array.Copy(data, address, exch_data128, 0, 128);
                Array.Copy(data, address, exch_writeData, 0, 128);

                exch_writeData[128] = data[address + 128];
                exch_writeData[129] = data[address + 129];

                int state = siDevice.SendData((ushort)(address + 0x0100 + 1056), exch_writeData);
                // Waits 35 ms after each send before polling for the reply.
                Thread.Sleep(35);

                int timeoutCounter = (int)(2000 / USBDeviceProvider_ESM.usbReadTimeout);
                while (timeoutCounter > 0)
                {
                    state = siDevice.ReceiveData((ushort)0xE05Au, exch_data128);
                    if (state > 0)
                    {
                        break;
                    }
                    timeoutCounter--;
                }

                // Returns false at the first block that gets no reply, and later blocks are not
                // sent.
                if (timeoutCounter <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        private byte[] ReadFullStatus(PortAPILib.CoSiDevice siDevice, ushort cmdValue, ushort cmdIndex)
        {
            return null;
        }
        private void CancelRequest()
        {
        }

        /// <summary>
        /// Queue of arrival, removal and upload-progress events filled from device callbacks.
        /// Access goes through eventsLocker.
        /// </summary>
        private class SiDeviceMonitor
        {
            public List<EventData> Events = new List<EventData>();
            CountDownTimer deviceArrivalTimer = null;
            object eventsLocker = new object();

            public PortAPILib.CoSiDevice SiDevice
            {
                get;
                private set;
            }
            public bool UpdateMode
            {
                get;
                set;
            }
            /// <summary>
            /// Clears pending events before dropping the device reference.
            /// </summary>
            public void Destroy()
            {
                lock (eventsLocker)
                {
                    Events.Clear();
                }
                SiDevice = null;
            }
            public bool CheckEvent(Event eventType)
            {
                lock (eventsLocker)
                {
                    return Events.Exists(item => item.eventType == eventType);
                }
            }
            /// <summary>
            /// Removes and returns the earliest queued event whose type is in eventTypes, or null.
            /// Events of other types stay queued.
            /// </summary>
            public EventData GetEvent(Event[] eventTypes)
            {
                lock (eventsLocker)
                {
                    EventData eventData = Events.FirstOrDefault(item => eventTypes.Contains(item.eventType));
                    if (eventData != null)
                    {
                        Events.Remove(eventData);
                    }
                    return eventData;
                }
            }
            private void device_OnOpenedDeviceArrival(PortAPILib.CoSiDevice siDevice)
            {
                AddEvent(Event.Arrival, 0);
            }
            private void device_OnOpenedDeviceRemoved(PortAPILib.CoSiDevice siDevice)
            {
                AddEvent(Event.Removed, 0);
            }
            private void device_OnUploadFirmware(double progress)
            {
                AddEvent(Event.UploadFirmware, progress);
            }
            /// <summary>
            /// progress is only set for UploadFirmware; arrival and removal pass 0.
            /// </summary>
            public void AddEvent(Event eventType, double progress)
            {
                lock (eventsLocker)
                {
                    Events.Add(new EventData() { eventType = eventType, progress = progress });
                }
            }

            public class EventData
            {
                public Event eventType;
                public double progress;
            }

            public enum Event
            {
                Arrival = 0,
                Removed = 1,
                UploadFirmware = 2
            }
        }
    }
}
