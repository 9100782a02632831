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
            CreateThread();
        }
        public override void CloseProvider()
        {
            DestroyThread();
        }
        /// <summary>
        /// The link opens with the provider, so a module is open while it is connected on it.
        /// </summary>
        public override bool OpenDevice(Device device)
        {
            return IsDeviceOpened(device);
        }
        public override void CloseDevice(Device device)
        {
            // The link closes with the provider.
        }
        public override bool IsDeviceOpened(Device device)
        {
            return siDeviceMonitor != null && device.Connected;
        }
        public override bool UpdateDeviceInfo(Device device, bool checkPresenceInDevices = true)
        {
            return checkPresenceInDevices ? IsDeviceOpened(device) : UpdateDeviceInfo(device, device.ObjectID);
        }
        /// <summary>
        /// A USB device was plugged in or out: the worker looks at the link again.
        /// </summary>
        public override void ProcessUSBChanged(USBChangedArgs args)
        {
            siDeviceMonitor?.AddEvent(args.EventType == USBChangedArgs.Event.Insertion ? SiDeviceMonitor.Event.Arrival : SiDeviceMonitor.Event.Removed, 0);
        }
        private void CreateThread()
        {
            if (thread != null)
                return;
            breakRequest = false;
            siDeviceMonitor = new SiDeviceMonitor(new PortAPILib.CoSiDevice());
            PublishProviderState(ProviderState.Connecting, 0, null);
            thread = new Thread(ExecutionThread) { IsBackground = true, Name = "USBDeviceProvider_ESM" };
            thread.Start();
        }
        private void DestroyThread()
        {
            if (thread == null)
                return;
            CancelRequest();
            thread.Join();
            thread = null;
            siDeviceMonitor.Destroy();
            siDeviceMonitor = null;
        }

        /// <summary>
        /// Looks for the module that is on the link when it opens, then handles the plug events
        /// and runs the tasks until the provider closes, and removes the module.
        /// </summary>
        private void ExecutionThread()
        {
            siDeviceMonitor.AddEvent(SiDeviceMonitor.Event.Arrival, 0);
            while (!breakRequest)
            {
                ProcessPortsEvents();
                ProcessTasks();
                Thread.Sleep(10);
            }
            RemoveDevices();
            PublishProviderState(ProviderState.Stopped, 0, null);
        }
        /// <summary>
        /// On an arrival or a removal the link is looked at again: a module that answers is
        /// announced (a known one takes the info read now), and when none answers the module
        /// known so far is removed.
        /// </summary>
        private void ProcessPortsEvents()
        {
            if (siDeviceMonitor.GetEvent(new[] { SiDeviceMonitor.Event.Arrival, SiDeviceMonitor.Event.Removed }) == null)
                return;
            PortAPILib.CoSiDevice siDevice = siDeviceMonitor.SiDevice;
            Device info = GetDeviceInfo(siDevice);
            if (info == null)
            {
                RemoveDevices();
                PublishProviderState(ProviderState.Searching, 0, null);
                return;
            }
            info.SetIdentity(this, siDevice.ObjectID, (byte[])info.GetData(Device.DataType.UID));
            info.MarkDeviceAsConnected(siDevice.ObjectID);
            UpdateDevices(info, out info);
            PublishProviderState(ProviderState.Connected, 100, null);
        }
        private void RemoveDevices()
        {
            Device[] known;
            lock (devicesLocker)
                known = devices.ToArray();
            foreach (Device device in known)
                RemoveDevice(device);
        }
        /// <summary>
        /// Returns null when the device info cannot be read, so callers must check for null.
        /// </summary>
        private Device GetDeviceInfo(PortAPILib.CoSiDevice siDevice)
        {
            ESMDevice device = new ESMDevice();
            if (UpdateDeviceInfo(device, siDevice.ObjectID))
            {
                return device;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the firmware version, build index, GUID and settings (the flash) of the module on
        /// the link into info; false when the module does not answer.
        /// </summary>
        private bool UpdateDeviceInfo(Device info, string objectID)
        {
            PortAPILib.CoSiDevice siDevice = siDeviceMonitor.SiDevice;
            byte[] fwVersion = Request(siDevice, DeviceCmd.CMD_GET_FW_VER, new byte[0]);
            byte[] buildIndex = Request(siDevice, DeviceCmd.CMD_GET_BUILD_INDEX, new byte[0]);
            byte[] guid = Request(siDevice, DeviceCmd.CMD_GET_GUID, new byte[0]);
            byte[] flash = fwVersion != null && buildIndex != null && guid != null ? ReadFullFlash(siDevice) : null;
            if (flash == null)
                return false;
            info.SetData(Device.DataType.Version_Firmware, Device.DataLocation.Device, new FWVersion
            {
                fwID = fwVersion.Take(11).ToArray(), majorVersion = fwVersion[11], minorVersion = fwVersion[12],
                day = fwVersion[13], month = fwVersion[14], year = fwVersion[15], buildIndex = buildIndex[0]
            });
            info.SetData(Device.DataType.UID, Device.DataLocation.Device, guid);
            info.SetData(Device.DataType.Data_Settings, Device.DataLocation.Device, flash);
            return true;
        }
        /// <summary>
        /// Sends a command and reads the module's whole reply, in parts from 0xE05A on; null when
        /// the module takes no command or gives no reply.
        /// </summary>
        private byte[] Request(PortAPILib.CoSiDevice siDevice, DeviceCmd cmd, byte[] data)
        {
            if (siDevice.SendData((ushort)cmd, data) != 0)
                return null;
            List<byte> reply = new List<byte>();
            byte[] part = new byte[Device.GetMinDataChunkSize(Device.DeviceType.ESM)];
            int dataLength;
            while ((dataLength = siDevice.ReceiveData((ushort)(0xE05Au + reply.Count), part)) > 0)
                reply.AddRange(part.Take(dataLength));
            return reply.Count > 0 ? reply.ToArray() : null;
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
            return task.TaskType == DeviceTask.Type.Reboot || task.TaskType == DeviceTask.Type.Exec || task.DataType == Device.DataType.Data_Settings
                || task.DataType == Device.DataType.Data_Licenses
                || task.TaskType == DeviceTask.Type.Get && task.DataType == Device.DataType.Data_Status;
        }
        private void ProcessTasks()
        {
            ProcessTasks_BeforeExecution();
            DeviceTask task = GetNextTask();
            if (task != null)
            {
                if (task.State == DeviceTask.TaskState.ReadyToExecution)
                    task.Start(0);
                if (!IsTaskSupported(task))
                    StopTaskWithError(task, "Not supported");
                else if (task.TaskType == DeviceTask.Type.Reboot)
                    ProcessTask_Reboot(task);
                else if (task.TaskType == DeviceTask.Type.Exec)
                    ProcessTask_Exec(task);
                else if (task.DataType == Device.DataType.Data_Status)
                    ProcessTask_GetStatus(task);
                else if (task.DataType == Device.DataType.Data_Licenses && task.TaskType == DeviceTask.Type.Get)
                    ProcessTask_GetLicenses(task);
                else if (task.DataType == Device.DataType.Data_Licenses)
                    ProcessTask_SetLicenses(task);
                else if (task.TaskType == DeviceTask.Type.Get)
                    ProcessTask_GetSettings(task);
                else
                    ProcessTask_SetSettings(task);
            }
            ProcessTasks_AfterExecution();
        }
        private void ProcessTask_Reboot(DeviceTask task)
        {
            ProcessTask_Exec(task);
        }
        private void ProcessTask_Exec(DeviceTask task)
        {
            ProcessTask_GetStatus(task);
        }
        /// <summary>
        /// The task's frame (a status request or a command) goes to the module, which answers
        /// with its status.
        /// </summary>
        private void ProcessTask_GetStatus(DeviceTask task)
        {
            byte[] status = ReadFullStatus(siDeviceMonitor.SiDevice, (byte[])task.InData);
            if (status == null)
                StopTaskWithError(task, "No reply");
            else
                task.Finish(true, status);
        }
        private void ProcessTask_GetSettings(DeviceTask task)
        {
            byte[] flash = ReadFullFlash(siDeviceMonitor.SiDevice);
            if (flash == null)
                StopTaskWithError(task, "No reply");
            else
                task.Finish(true, flash);
        }
        private void ProcessTask_SetSettings(DeviceTask task)
        {
            if (WriteFlash(siDeviceMonitor.SiDevice, (byte[])task.InData))
                task.Finish(true, task.InData);
            else
                StopTaskWithError(task, task.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess) != null ? "Cancelled" : "No reply");
        }
        private void ProcessTask_SetFirmware(DeviceTask task)
        {
        }
        private void ProcessTask_SetRescueFirmware(DeviceTask task)
        {
        }
        /// <summary>
        /// Reads the module's licence info: after the result of the module's check of its licence
        /// file's signature, the file's header and the module's GUID. No licence file is no error;
        /// the info tells it. The licences found are kept on the device.
        /// </summary>
        private void ProcessTask_GetLicenses(DeviceTask task)
        {
            byte[] reply = Request(siDeviceMonitor.SiDevice, DeviceCmd.CMD_GET_LICENSE_INFO, new byte[0]);
            if (reply == null)
            {
                task.Device.ErrorCode = 4;
                StopTaskWithError(task, "No reply");
                return;
            }
            byte[] info = reply.Skip(1).ToArray();
            task.Device.ErrorCode = reply[0] == (byte)DeviceSignatureChkResult.INVALID ? 7 : 0;
            task.Device.lastLicensedState = new Device.LicensedState(info, reply[0] == (byte)DeviceSignatureChkResult.OK);
            task.Finish(true, info);
        }
        /// <summary>
        /// Sends a licence request to the module. A licence it takes is read back with the licence
        /// info; a refusal leaves the code the licensing window tells: the file is made for another
        /// module (5), has an inappropriate format (6), or the exchange failed (4).
        /// </summary>
        private void ProcessTask_SetLicenses(DeviceTask task)
        {
            byte[] reply = Request(siDeviceMonitor.SiDevice, DeviceCmd.CMD_PROCESS_LICENSE_REQUEST, (byte[])task.InData);
            ProcessLicenseRequestResult? result = reply == null ? null : (ProcessLicenseRequestResult?)reply[0];
            if (result == ProcessLicenseRequestResult.ENGINE_VALID_LICENSE_FILE)
            {
                ProcessTask_GetLicenses(task);
                return;
            }
            task.Device.ErrorCode = result == ProcessLicenseRequestResult.ENGINE_INVALID_LICENSE_FILE_SERIAL ? 5
                : result == ProcessLicenseRequestResult.ENGINE_INVALID_LICENSE_FILE_TYPE || result == ProcessLicenseRequestResult.ENGINE_INVALID_LICENSE_FILE_UPDATE_INDEX ? 6 : 4;
            StopTaskWithError(task, result?.ToString() ?? "No reply");
        }

        /// <summary>
        /// Walks 32 steps of 128 (0 to 3968). Each step sends 90 zero bytes with command word
        /// 0xE160 + step, then reads a 256-byte reply, whose first 128 bytes are the flash at step.
        /// A failed send and a failed or empty read return null at once.
        /// </summary>
        private byte[] ReadFullFlash(PortAPILib.CoSiDevice siDevice)
        {
            byte[] data90 = new byte[90];
            byte[] data256 = new byte[256];
            byte[] part = new byte[256];
            byte[] flash = new byte[4096];

            for (int step = 0; step < 4096; step += 128)
            {
                for (int i = 0; i < 90; i++)
                {
                    data90[i] = 0;
                }
                int state = siDevice.SendData((ushort)(0xE160u + step), data90);
                if (state == 0)
                {
                    state = siDevice.ReceiveData((ushort)0xE05Au, data256);
                    if (state <= 0)
                    {
                        return null;
                    }
                    else
                    {
                        // A reply can arrive in parts. The read command word advances by the
                        // number of bytes already received, and each part goes after them, until
                        // 256 are in.
                        while (state < 256)
                        {
                            int dataLength = siDevice.ReceiveData((ushort)(0xE05Au + state), part);
                            if (dataLength <= 0)
                            {
                                return null;
                            }
                            Array.Copy(part, 0, data256, state, dataLength);
                            state += dataLength;
                        }
                        Array.Copy(data256, 0, flash, step, 128);
                    }
                }
                else
                {
                    return null;
                }
            }

            return flash;
        }
        /// <summary>
        /// Each frame carries 128 bytes from the current address plus the two bytes that follow,
        /// zero after the last block. The command word is address + 0x0100 + 1056, so address 128
        /// uses 0x05A0. The running task (currentTask) is told the progress after each block, and
        /// its cancel flag, like closing the provider, stops the write.
        /// </summary>
        private bool WriteFlash(PortAPILib.CoSiDevice siDevice, byte[] data)
        {
            byte[] data128 = new byte[128];
            byte[] writeData = new byte[130];

            for (int address = 0; address < data.Length; address += 128)
            {
                Array.Copy(data, address, data128, 0, 128);
                Array.Copy(data, address, writeData, 0, 128);

                writeData[128] = address + 128 < data.Length ? data[address + 128] : (byte)0;
                writeData[129] = address + 129 < data.Length ? data[address + 129] : (byte)0;

                int state = siDevice.SendData((ushort)(address + 0x0100 + 1056), writeData);
                // Waits 35 ms after each send before polling for the reply.
                Thread.Sleep(35);

                int timeoutCounter = state == 0 ? (int)(2000 / USBDeviceProvider_ESM.usbReadTimeout) : 0;
                while (timeoutCounter > 0)
                {
                    state = siDevice.ReceiveData((ushort)0xE05Au, data128);
                    if (state > 0)
                    {
                        break;
                    }
                    timeoutCounter--;
                }

                // Returns false at the first block that is not taken or gets no reply, and later
                // blocks are not sent.
                if (timeoutCounter <= 0)
                {
                    return false;
                }
                NotifyTaskProgress(currentTask, (address + 128) * 100 / data.Length, currentTask.Description);
                if (breakRequest || currentTask.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess) != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a frame (a status request or a command) to the module's main buffer and reads
        /// its whole reply, the module's status.
        /// </summary>
        private byte[] ReadFullStatus(PortAPILib.CoSiDevice siDevice, byte[] request)
        {
            return Request(siDevice, DeviceCmd.CMD_WR_BUF_MAIN, request);
        }
        /// <summary>
        /// Asks the worker to break off: a running write stops after its block, and the thread ends.
        /// </summary>
        private void CancelRequest()
        {
            breakRequest = true;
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

            public SiDeviceMonitor(PortAPILib.CoSiDevice siDevice)
            {
                SiDevice = siDevice;
                siDevice.OnOpenedDeviceArrival += device_OnOpenedDeviceArrival;
                siDevice.OnOpenedDeviceRemoved += device_OnOpenedDeviceRemoved;
                siDevice.OnUploadFirmware += device_OnUploadFirmware;
            }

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
