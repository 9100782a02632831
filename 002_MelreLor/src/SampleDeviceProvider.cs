using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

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
        }

        /// <summary>States if provider is ready to perform commands</summary>
        /// <returns>True if provider is ready</returns>
        public override bool IsProviderReady { get { return true; } }

        /// <summary>Opens provider</summary>
        public override void OpenProvider()
        {
        }

        /// <summary>Closes provider</summary>
        public override void CloseProvider()
        {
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
        }

        /// <summary>Destroys the thread</summary>
        private void DestroyThread()
        {
        }

        /// <summary>Thread execution function</summary>
        private void ThreadFunction()
        {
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
            // Returns null rather than an empty array, so callers must check for null before
            // iterating.
            return null;
        }
    }
}
