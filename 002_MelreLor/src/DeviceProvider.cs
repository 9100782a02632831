using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

// device provider scheme for device managment
// - get events from device hardware system 
// - verify and convert hardware object to common device object

namespace MelreLor
{
    /// <summary>
    /// Base for USB and web channels. Most members are virtual, and the base bodies give the
    /// fallback a channel gets when it does not override them.
    /// </summary>
    public class DeviceProvider
    {
        /// <summary>
        /// Keep USB first: new Type() in InterfaceType yields the first member, so inserting a
        /// member before it changes what the base property returns.
        /// </summary>
        public enum Type // for those COM can do work
        {
            // USB
            USB,
            // WiFi
            WEB
        };

        /// <summary>
        /// Channels override this; without an override the base reports the zero value, USB.
        /// </summary>
        public virtual Type InterfaceType { [MethodImpl(MethodImplOptions.NoInlining)] get { return new Type(); } }

        protected List<Device> devices;
        protected object devicesLocker;

        #region Provider operation

        public virtual bool IsProviderReady { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OpenProvider() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CloseProvider() { }

        /// <summary>
        /// GeneralError is the zero value, so it is what State returns and what any unset
        /// ProviderState holds; keep it first.
        /// </summary>
        public enum ProviderState
        {
            GeneralError,
            Disconnected,
            ConnectionError,
            Connecting,
            Searching,
            Connected,
            Exchange
        };

        /// <summary>
        /// Events stay null until something subscribes, so raising any of them needs a null check.
        /// </summary>
        public event _OnChangeProviderState OnChangeProviderState;
        public delegate void _OnChangeProviderState(ProviderState state, int progress, string description);

        /// <summary>
        /// The setter is private, so a derived channel cannot assign State directly.
        /// </summary>
        public ProviderState State { [MethodImpl(MethodImplOptions.NoInlining)]get { return new ProviderState();  } [MethodImpl(MethodImplOptions.NoInlining)] private set { } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void PublishProviderState(ProviderState state, int progress, string description)
        {
        }
        private int lastProgress = 0;
        private string lastDescription = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void PublishLastProviderProgress(ProviderState state, string description)
        {
        }
        #endregion

        #region Data set operation 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetData(string objectName, Device.DeviceType[] devicesTypes, Device.DataType dataType, Device.DataLocation location, Object data)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveData(string objectName, Device.DeviceType[] devicesTypes, Device.DataType dataType)
        {
        }
        #endregion

        #region Data get operation
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Device[] GetDevicesByObjectID(string objectID)
        {
            // The base returns null rather than an empty array, so callers must test for null
            // before enumerating.
            return null;
        }

        #region operate with devices

        #region operate device arriving/relaxing


        public event _OnDevice OnDeviceArrival;
        public delegate void _OnDevice(Device device);

        public event _OnDevice OnDeviceRemoved;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool OpenDevice(Device device) // open,read all info from device , and add data to it 
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CloseDevice(Device device) { } // close (if it possible) 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsDeviceOpened(Device device) { return true; } // check open device

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool UpdateDeviceInfo(Device device, bool checkPresenceInDevices = true)
        {
            return true;
        }

        #endregion operate device arriving/relaxing

        #region operate with tasks

        protected DeviceTask currentTask;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsTaskSupported(DeviceTask task)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DeviceTask[] GetCurrentTasks(Device device)
        {
            // Null here too, so code that walks a device's tasks must allow for it when a channel
            // does not override this.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ProcessTrigger(DeviceTask.Trigger trigger, Device.DataType dataType, bool mandatoryProcess)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceTask[] GetTasksForApprove(string objectID)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceTask[] GetUnsupportedTasks(string objectID)
        {
            return null ;
        }

        #region Events
        #region Task execution progress change
        public event _OnChangeTaskProgress OnChangeTaskProgress;
        public delegate void _OnChangeTaskProgress(DeviceTask task, int progress);
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyTaskProgress(DeviceTask task, int progress, string message)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StopTaskWithError(DeviceTask task, string message)
        {
        }

        #endregion

        #region Repeat task notification

        public event _OnRepeatTask OnRepeatTask;
        public delegate void _OnRepeatTask(DeviceTask task);
        #endregion
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ProcessTasks_BeforeExecution()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ProcessTasks_AfterExecution()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DeviceTask GetNextTask()
        {
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveTask(DeviceTask task)
        {
        }
        #endregion operate with tasks
        #endregion operate with devices
        #endregion

        #region Service functions

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Device CreateDeviceBySerial(DeviceProvider provider, string serial, byte[] guid)
        {
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateDevices(Device device, out Device updatedDevice)
        {
            // An out parameter must be assigned on every path, so the base hands back null;
            // callers must check updatedDevice before using it.
            updatedDevice = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveDevice(Device device)// корректное удаление устройства - вышел из зоны приема
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateLastExchangeTimestamp(string objectID)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateConnectionQuality(string objectID, byte connectionQuality)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceProvider()
        {
        }

        /// <summary>
        /// Created with the field, so the list already exists when the constructor body runs.
        /// </summary>
        private List<string> notSupportedDeviceNotifications = new List<string>(); // serial list
    }
}
