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
            Exchange,
            Stopped
        };

        /// <summary>
        /// Events stay null until something subscribes, so raising any of them needs a null check.
        /// </summary>
        public event _OnChangeProviderState OnChangeProviderState;
        public delegate void _OnChangeProviderState(DeviceProvider provider, ProviderState state, int progress, string description);

        /// <summary>
        /// The setter is private, so a derived channel cannot assign State directly.
        /// </summary>
        public ProviderState State { [MethodImpl(MethodImplOptions.NoInlining)]get { return state;  } [MethodImpl(MethodImplOptions.NoInlining)] private set { state = value; } }
        private ProviderState state;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void PublishProviderState(ProviderState state, int progress, string description)
        {
            State = state;
            lastProgress = progress;
            lastDescription = description;
            if (OnChangeProviderState != null)
                OnChangeProviderState(this, state, progress, description);
        }
        private int lastProgress = 0;
        private string lastDescription = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void PublishLastProviderProgress(ProviderState state, string description)
        {
            PublishProviderState(state, lastProgress, description ?? lastDescription);
        }
        #endregion

        #region Data set operation 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetData(string objectName, Device.DeviceType[] devicesTypes, Device.DataType dataType, Device.DataLocation location, Object data)
        {
            foreach (Device device in GetDevicesByObjectID(objectName, devicesTypes))
                device.SetData(dataType, location, data);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveData(string objectName, Device.DeviceType[] devicesTypes, Device.DataType dataType)
        {
            foreach (Device device in GetDevicesByObjectID(objectName, devicesTypes))
                device.RemoveData(dataType);
        }
        /// <summary>
        /// ALL_DEVICES in the list selects devices of any type.
        /// </summary>
        private Device[] GetDevicesByObjectID(string objectID, Device.DeviceType[] devicesTypes)
        {
            return GetDevicesByObjectID(objectID).Where(d => devicesTypes.Contains(Device.DeviceType.ALL_DEVICES) || devicesTypes.Contains(d.Type)).ToArray();
        }
        #endregion

        #region Data get operation
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Device[] GetDevicesByObjectID(string objectID)
        {
            lock (devicesLocker)
                return devices.Where(d => d.ObjectID == objectID).ToArray();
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
        /// <summary>
        /// A USB device was plugged in or out (the main window's plug notice): a channel looks
        /// again for its arrived or removed devices. The base has no devices on USB to look for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ProcessUSBChanged(USBChangedArgs args) { }

        #endregion operate device arriving/relaxing

        #region operate with tasks

        protected DeviceTask currentTask;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsTaskSupported(DeviceTask task)
        {
            return true;
        }

        /// <summary>Queues the task on its device, for this provider to run.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTask(DeviceTask task)
        {
            task.Device.AddTask(task, false);
        }

        /// <summary>
        /// Whether a paused device's connection is to be kept (true) while someone looks at it. A
        /// channel whose connection does not sleep has nothing to keep.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void KeepConnectionChanged(bool keep) { }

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
            foreach (Device device in Devices)
                device.ProcessTaskTrigger(trigger, dataType, mandatoryProcess);
        }

        /// <summary>
        /// Releases a task waiting in its device's queue for execution; true while the task is
        /// queued or running, false once it has left the queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool QueueTask(DeviceTask task)
        {
            if (!task.Device.Tasks.Contains(task))
                return false;
            task.mode = DeviceTask.Mode.Execution;
            task.ProcessTrigger(task.TaskTrigger, true);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceTask[] GetTasksForApprove(string objectID)
        {
            return GetDevicesByObjectID(objectID).SelectMany(d => d.GetTasksForApprove()).Where(t => t.State == DeviceTask.TaskState.WaitForApprove).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceTask[] GetUnsupportedTasks(string objectID)
        {
            return GetDevicesByObjectID(objectID).SelectMany(d => d.GetUnsupportedTasks()).Where(t => !IsTaskSupported(t)).ToArray();
        }

        #region Events
        #region Task execution progress change
        public event _OnChangeTaskProgress OnChangeTaskProgress;
        public delegate void _OnChangeTaskProgress(DeviceTask task, int progress, string message, bool error);
        /// <summary>
        /// progress counts from the task's ProgressStartStepPercent; the event is raised only when
        /// the resulting percent changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyTaskProgress(DeviceTask task, int progress, string message)
        {
            int percents;
            if (task.IsProgressPercentsChange(progress, 1, out percents) && OnChangeTaskProgress != null)
                OnChangeTaskProgress(task, percents, message, false);
        }
        /// <summary>
        /// Fails the running task; the error carries the last notified percent as a negative value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StopTaskWithError(DeviceTask task, string message)
        {
            task.Finish(false, null);
            if (OnChangeTaskProgress != null)
                OnChangeTaskProgress(task, -task.ProgressLastNotifiedPercents, message, true);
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
            // Immidiatelly-triggered tasks need no outside event; cancelled tasks are dropped.
            foreach (DeviceTask task in Devices.SelectMany(d => d.Tasks))
            {
                if (task.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess) != null)
                {
                    task.Terminate();
                    RemoveTask(task);
                }
                else
                    task.ProcessTrigger(DeviceTask.Trigger.Immidiatelly, false);
            }
            if (currentTask != null && currentTask.GetAppField(DeviceTask.DeviceTaskAppField.System_WasDeleted) != null)
                currentTask = null;
        }
        /// <summary>
        /// A running task past its timeout fails. The current task, still running with no step
        /// delay and a RepeatInterval (seconds), is restarted after that interval. A finished task
        /// leaves the queue, a completed one stores its OutData first, and its follow-up task for
        /// that outcome is queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ProcessTasks_AfterExecution()
        {
            foreach (DeviceTask task in Devices.SelectMany(d => d.Tasks))
            {
                if (task.State == DeviceTask.TaskState.InProgress && task.IsTimeout)
                    StopTaskWithError(task, "Timeout");

                DeviceTask next;
                switch (task.State)
                {
                    case DeviceTask.TaskState.InProgress:
                        if (task == currentTask && task.RepeatInterval > 0 && task.NextStepDelay == 0)
                        {
                            int delay = (int)((task.RepeatInterval + task.AdditionalRepeatInterval) * 1000);
                            task.AdditionalTimeout += (uint)delay;
                            task.Restart(delay);
                            if (OnRepeatTask != null)
                                OnRepeatTask(task);
                        }
                        continue;
                    case DeviceTask.TaskState.Completed:
                        if (task.UpdateLocationAtSucceeded != Device.DataLocation.Undefined)
                            task.Device.SetData(task.DataType, task.UpdateLocationAtSucceeded, task.OutData);
                        next = task.TaskToAdd_OnCompleted;
                        break;
                    case DeviceTask.TaskState.Failed:
                        next = task.TaskToAdd_OnFailed;
                        break;
                    case DeviceTask.TaskState.Terminated:
                        next = task.TaskToAdd_OnTerminateExecution;
                        break;
                    default:
                        continue;
                }
                RemoveTask(task);
                if (next != null)
                    next.Device.AddTask(next, false);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DeviceTask GetNextTask()
        {
            currentTask = Devices.Select(d => d.GetNextTask()).Where(t => t != null).OrderByDescending(t => t.Priority).FirstOrDefault();
            return currentTask;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveTask(DeviceTask task)
        {
            task.Device.RemoveTask(task);
            if (currentTask == task)
                currentTask = null;
        }
        private Device[] Devices
        {
            get { lock (devicesLocker) return devices.ToArray(); }
        }
        #endregion operate with tasks
        #endregion operate with devices
        #endregion

        #region Service functions

        #endregion

        /// <summary>
        /// The X21 model the serial starts with (e.g. "X21TM-0100"); null for any other serial.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Device CreateDeviceBySerial(DeviceProvider provider, string serial, byte[] guid)
        {
            X21Device device = serial.StartsWith("X21BT") ? new X21BT_Device() : serial.StartsWith("X21TM") ? new X21TM_Device()
                : serial.StartsWith("X21NG") ? (X21Device)new X21NG_Device() : null;
            device?.SetIdentity(provider, serial, guid);
            return device;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateDevices(Device device, out Device updatedDevice)
        {
            // A device already known by its UniqueID takes the new device's data and stays the
            // live object; an unknown one is added and announced.
            lock (devicesLocker)
            {
                updatedDevice = devices.FirstOrDefault(d => d.UniqueID == device.UniqueID);
                if (updatedDevice == null)
                    devices.Add(device);
            }
            if (updatedDevice != null)
            {
                updatedDevice.UpdateDeviceData(device);
                return;
            }
            updatedDevice = device;
            if (OnDeviceArrival != null)
                OnDeviceArrival(device);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemoveDevice(Device device)// корректное удаление устройства - вышел из зоны приема
        {
            // Out of the list, so that the device is announced again when it comes back.
            lock (devicesLocker)
                devices.Remove(device);
            device.MarkDeviceAsDisconnected();
            device.ClearFreeTasks();
            if (OnDeviceRemoved != null)
                OnDeviceRemoved(device);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateLastExchangeTimestamp(string objectID)
        {
            foreach (Device device in GetDevicesByObjectID(objectID))
                device.UpdateLastExchangeTimestamp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateConnectionQuality(string objectID, byte connectionQuality)
        {
            foreach (Device device in GetDevicesByObjectID(objectID))
                device.SetData(Device.DataType.Data_ConnectionQuality, Device.DataLocation.Local, connectionQuality);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceProvider()
        {
            devices = new List<Device>();
            devicesLocker = new object();
        }

        /// <summary>
        /// Created with the field, so the list already exists when the constructor body runs.
        /// </summary>
        private List<string> notSupportedDeviceNotifications = new List<string>(); // serial list
    }
}
