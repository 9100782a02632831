using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>Sample device provider class</summary>
    public class SampleDeviceProvider : DeviceProvider
    {
        private IDSettingsType idSettingsType;
        private Thread thread;
        private bool terminateRequest;

        /// <summary>Initializes an instance of sample device provider class</summary>
        public SampleDeviceProvider()
        {
        }

        /// <summary>Gets type of the provider interface</summary>
        /// <returns>Provider interface type</returns>
        public override DeviceProvider.Type InterfaceType { get { return default(DeviceProvider.Type); } }

        /// <summary>Sets value of specified data type in specified device or file</summary>
        /// <param name="objectName">Object name</param>
        /// <param name="devicesTypes">Device types of objects for work</param>
        /// <param name="dataType">Data type</param>
        /// <param name="location">Location of data (device or file)</param>
        /// <param name="data">Value to set</param>
        public override void SetData(string objectName, Device.DeviceType[] devicesTypes, Device.DataType dataType, Device.DataLocation location, Object data)
        {
            base.SetData(objectName, devicesTypes, dataType, location, data);
        }

        /// <summary>States if provider is ready to perform commands</summary>
        /// <returns>True if provider is ready</returns>
        public override bool IsProviderReady { get { return true; } }

        /// <summary>Opens provider</summary>
        public override void OpenProvider()
        {
            CreateThread();
        }

        /// <summary>Closes provider</summary>
        public override void CloseProvider()
        {
            DestroyThread();
        }

        /// <summary>Opens device</summary>
        /// <param name="device">Device to open</param>
        /// <returns>True if successful</returns>
        public override bool OpenDevice(Device device)
        {
            // Always reports success, without touching any hardware.
            return true;
        }

        /// <summary>Closes device</summary>
        /// <param name="device">Device to close</param>
        public override void CloseDevice(Device device)
        {
        }

        /// <summary>States wheither the device is opened</summary>
        /// <param name="device">Device to check</param>
        /// <returns>True if the device is opened</returns>
        public override bool IsDeviceOpened(Device device)
        {
            // Always true, so a Stopped provider has CloseDevice called on every known device,
            // which does nothing here.
            return true;
        }

        /// <summary>Updates device and file info</summary>
        /// <param name="device">Device to update the info</param>
        /// <param name="checkPresenceInDevices">Flag of checkup in opened devices instead of doing device queries</param>
        /// <returns>True if successfull</returns>
        public override bool UpdateDeviceInfo(Device device, bool checkPresenceInDevices = true)
        {
            // Reports success without refreshing any device or file data.
            return true;
        }

        /// <summary>Creares a thread</summary>
        private void CreateThread()
        {
            if (thread != null)
                return;
            terminateRequest = false;
            PublishProviderState(ProviderState.Connecting, 0, null);
            thread = new Thread(ThreadFunction) { IsBackground = true, Name = "SampleDeviceProvider" };
            thread.Start();
        }

        /// <summary>Destroys the thread</summary>
        private void DestroyThread()
        {
            if (thread == null)
                return;
            terminateRequest = true;
            thread.Join();
            thread = null;
        }

        /// <summary>Thread execution function</summary>
        /// <remarks>
        /// Brings one sample device of the catalogue's first ID settings entry: settings data
        /// sized for the entry's params, holding the car ID of its first modification that has
        /// one and the default kit ID. Then runs the device's tasks until the provider closes,
        /// and removes the device.
        /// </remarks>
        private void ThreadFunction()
        {
            Device device;
            try
            {
                ImmoControl catalogue = new ImmoControl();
                catalogue.Load(Properties.Settings.Default.CommonXmlFileName);
                idSettingsType = catalogue.IDSettings[0];

                Modification[] modifications = idSettingsType.Models.SelectMany(x => x.Modifications).ToArray();
                Param[] parameters = modifications.SelectMany(x => x.Adapters).Where(x => x.Modes != null).SelectMany(x => x.Modes)
                    .Where(x => x.Parameters != null).SelectMany(x => x.Parameters.ParamList).ToArray();
                byte[] settings = new byte[parameters.Length == 0 ? USBDevice.IOMapDataAddr : parameters.Max(x => x.Address) + 1];
                Utils.SetUInt16LE(settings, USBDevice.ImmobTypeAddr, modifications.Select(x => x.CarId).FirstOrDefault(x => x != 0));
                settings[USBDevice.ImmoKitIDAddr] = USBDevice.default_KitID;

                device = new Device(this, "SAMPLE-0001", Encoding.ASCII.GetBytes("SAMPLE-DEVICE-01"));
                device.SetData(Device.DataType.ID_DeviceType, Device.DataLocation.Local, "SAMPLE");
                device.SetData(Device.DataType.ID_SettingsType, Device.DataLocation.Local, 0);
                device.SetData(Device.DataType.Version_Firmware, Device.DataLocation.Local,
                    new FWVersion { fwID = Encoding.ASCII.GetBytes("SAMPLE_____"), majorVersion = 2, minorVersion = 10, day = 15, month = 3, year = 24 });
                device.SetData(Device.DataType.Data_Settings, Device.DataLocation.Local, settings);
                device.MarkDeviceAsConnected(device.Serial);
            }
            catch (Exception ex)
            {
                PublishProviderState(ProviderState.GeneralError, 0, ex.Message);
                return;
            }

            UpdateDevices(device, out device);
            PublishProviderState(ProviderState.Connected, 100, null);

            while (!terminateRequest)
            {
                ProcessTasks_BeforeExecution();
                DeviceTask task = GetNextTask();
                if (task != null)
                {
                    if (task.State == DeviceTask.TaskState.ReadyToExecution)
                        task.Start(0);
                    for (int step = 1; step <= 4 && !terminateRequest; step++)
                    {
                        Thread.Sleep(20);
                        NotifyTaskProgress(task, step * 25, task.Description);
                    }
                    // Set answers with the data it wrote, Get with what the device holds; the base
                    // stores the answer in the device at the task's UpdateLocationAtSucceeded.
                    task.Finish(true, task.TaskType == DeviceTask.Type.Set ? task.InData
                        : task.Device.DataTypes.Contains(task.DataType) ? task.Device.GetData(task.DataType) : null);
                }
                ProcessTasks_AfterExecution();
                Thread.Sleep(10);
            }

            RemoveDevice(device);
            PublishProviderState(ProviderState.Stopped, 0, null);
        }

        /// <summary>States if specified task is supported</summary>
        /// <param name="task">Task to perform</param>
        /// <returns>True if the task is supported</returns>
        public override bool IsTaskSupported(DeviceTask task)
        {
            // Every task is reported as supported, whatever its kind.
            return true;
        }

        /// <summary>Returns list of tasks which are currently performed on the device</summary>
        /// <param name="device">Device to check</param>
        /// <returns>List of active tasks</returns>
        public override DeviceTask[] GetCurrentTasks(Device device)
        {
            // The task the thread is running, when it belongs to this device.
            DeviceTask task = currentTask;
            return task != null && task.Device == device ? new DeviceTask[] { task } : new DeviceTask[0];
        }
    }
}
