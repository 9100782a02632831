using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using HidLibrary;

namespace MelreLor
{
    /// <summary>
    /// USB provider for X21 units (USB HID). Opened, and again at each USB plug notice, it looks
    /// for units and brings each new one with the properties it reports, its firmware version and
    /// its settings; it runs their tasks through each unit's exchange until it is closed. A unit
    /// that goes away is removed.
    /// </summary>
    public class USBDeviceProvider_X21 : DeviceProvider
    {
        private Thread thread;
        private bool terminateRequest;
        private bool lookForDevices;
        private readonly Dictionary<HidDevice, Device> units = new Dictionary<HidDevice, Device>();

        public override DeviceProvider.Type InterfaceType
        {
            get { return Type.USB; }
        }

        public override void OpenProvider()
        {
            if (thread != null)
                return;
            terminateRequest = false;
            lookForDevices = true;
            PublishProviderState(ProviderState.Connecting, 0, null);
            thread = new Thread(ThreadFunction) { IsBackground = true, Name = "USBDeviceProvider_X21" };
            thread.Start();
        }

        public override void CloseProvider()
        {
            if (thread == null)
                return;
            terminateRequest = true;
            thread.Join();
            thread = null;
        }

        public override void ProcessUSBChanged(USBChangedArgs args)
        {
            lookForDevices = true;
        }

        private void ThreadFunction()
        {
            while (!terminateRequest)
            {
                if (lookForDevices)
                {
                    lookForDevices = false;
                    foreach (HidDevice hidDevice in HidDevices.Enumerate().Where(x => !units.ContainsKey(x)))
                    {
                        Device device = GetDeviceInfo(hidDevice);
                        if (device == null)
                            continue;
                        UpdateDevices(device, out device);
                        units[hidDevice] = device;
                    }
                    PublishProviderState(ProviderState.Connected, 100, null);
                }
                ProcessTasks_BeforeExecution();
                DeviceTask task = GetNextTask();
                if (task != null)
                    ProcessTask(task);
                ProcessTasks_AfterExecution();
                RemoveUnits(units.Keys.Where(x => !x.IsConnected).ToArray());
                Thread.Sleep(10);
            }

            RemoveUnits(units.Keys.ToArray());
            PublishProviderState(ProviderState.Stopped, 0, null);
        }

        private void RemoveUnits(HidDevice[] hidDevices)
        {
            foreach (HidDevice hidDevice in hidDevices)
            {
                RemoveDevice(units[hidDevice]);
                units.Remove(hidDevice);
            }
        }

        /// <summary>
        /// The unit on hidDevice, made by the serial it reports, with its properties (the device ID
        /// answer: the unit's 8-byte ID, then "name=value" lines by the names Device.Properties
        /// reads), version and settings; null when it does not answer or is no X21 unit.
        /// </summary>
        private Device GetDeviceInfo(HidDevice hidDevice)
        {
            X21HIDExchange exchange = new X21HIDExchange();
            exchange.hidEventCacher(hidDevice, EventArgs.Empty);
            byte[] id = exchange.Exchange(X21USBExchange.MessageType.MSG_TYPE_REQUEST_DEVICE_ID, null, 8, 5);
            if (id == null)
                return null;
            string[][] properties = Encoding.UTF8.GetString(id, 8, id.Length - 8).Split('\n').Select(x => x.Split(new[] { '=' }, 2)).ToArray();
            X21Device device = CreateDeviceBySerial(this, properties.First(x => x[0] == "Serial Number")[1], id.Take(8).ToArray()) as X21Device;
            if (device == null || !device.Open(exchange))
                return null;
            foreach (string[] property in properties)
                device.Properties[property[0]] = property[1];
            device.MarkDeviceAsConnected(device.Serial);
            return device;
        }

        public override bool IsTaskSupported(DeviceTask task)
        {
            return task.TaskType == DeviceTask.Type.Reboot || (task.TaskType == DeviceTask.Type.Set && task.DataType == Device.DataType.Data_Settings);
        }

        /// <summary>
        /// Writes the settings text to the unit (Set Data_Settings) or reboots it.
        /// </summary>
        private void ProcessTask(DeviceTask task)
        {
            X21Device device = (X21Device)task.Device;
            if (task.State == DeviceTask.TaskState.ReadyToExecution)
                task.Start(0);
            if (!IsTaskSupported(task))
                StopTaskWithError(task, "Not supported");
            else if (task.TaskType == DeviceTask.Type.Set ? !device.WriteSettings((string)task.InData) : !device.Exchange.Reboot((int)task.Timeout))
                StopTaskWithError(task, "No answer");
            else
            {
                NotifyTaskProgress(task, 100, task.Description);
                task.Finish(true, task.InData);
            }
        }
    }
}
