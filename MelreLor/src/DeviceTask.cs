/*
 * Holds one unit of work for a Device (a get, set, reboot or exec on a data type) and tracks it
 * through a TaskState machine from waiting, through running, to an end state. A new task starts in
 * WaitForTrigger, the enum's default, because the constructor never assigns State; ProcessTrigger
 * or ProcessApproveTask then make it ReadyToExecution. Start moves it to InProgress, Restart only
 * re-arms a start delay, and Finish sets Completed or Failed and then calls FinishCallback. State
 * changes take stateLocker, while the app-field flags use their dictionary as a separate lock.
 * Timing properties turn DateTime deadlines into millisecond counts, and a progress helper rounds
 * an overall percentage and reports whether it changed.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Ionic.Zip;
using Ionic.Crc;
using System.Linq.Expressions;
using System.Security.Authentication;

namespace MelreLor
{
    public class DeviceTask
    {
        /// <summary>
        /// Member order matters: ExecutionTime treats every state up to ReadyToExecution as not yet
        /// started, so a new state inserted before InProgress counts as not started.
        /// </summary>
        public enum TaskState { 
            WaitForTrigger, 
            WaitForApprove, 
            ReadyToExecution, 
            InProgress, 
            Completed, 
            Failed, 
            Terminated }

        /// <summary>
        /// Order matters: the constructor requires inData for Set and every later member, so only
        /// Get may be created with null input.
        /// </summary>
        public enum Type { Get, Set, Reboot, Exec }
        
        public enum Trigger { Immidiatelly, AtApply}

        /// <summary>
        /// Execution once the task was released through its provider's QueueTask, Query before.
        /// </summary>
        public enum Mode { Query, Execution }
        internal Mode mode;
        /// <summary>Releases the task on its device's provider: QueueTask.</summary>
        public bool Execute()
        {
            // Returns whatever the provider's QueueTask reports; this method itself does not
            // change State or any other task field.
            return device.Provider.QueueTask(this);
        }
        /// <summary>The data updates of the task's device.</summary>
        public event Device._OnUpdateData OnUpdateData
        {
            // Handlers attach to the whole device, not to this task, so they also see updates for
            // other data types. Removing must pass the same delegate instance that was added.
            add { device.OnUpdateData += value; }
            remove { device.OnUpdateData -= value; }
        }

        /// <summary>
        /// System flags a device or provider sets on a task; an unset field reads as null.
        /// </summary>
        public enum DeviceTaskAppField { System_WasDeleted, System_CancelTaskProcess }
        /// <summary>
        /// The dictionary doubles as its own lock object. Values are untyped, so readers must cast
        /// what they stored.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<DeviceTaskAppField, object> appFields = new System.Collections.Generic.Dictionary<DeviceTaskAppField, object>();
        public object GetAppField(DeviceTaskAppField field)
        {
            // An unset field and a field explicitly set to null both read as null, so callers
            // cannot tell them apart.
            lock (appFields) return appFields.TryGetValue(field, out object value) ? value : null;
        }
        public void SetAppField(DeviceTaskAppField field, object value)
        {
            // The indexer overwrites an existing entry instead of throwing on a duplicate key as
            // Add would, so setting a flag twice is harmless.
            lock (appFields) appFields[field] = value;
        }

        /// <summary>
        /// Tasks of one profile do the same work: the same task type on the same data type.
        /// </summary>
        public string ProfileKey
        {
            // Joins the task type's name and DataType's string form with a colon; for example, a
            // Set task gives "Set:" followed by the data type. Two tasks with equal keys may still
            // differ in InData, Options or RequestString.
            get { return TaskType + ":" + DataType; }
        }
        /// <summary>
        /// TaskStatus and Status are the names Device uses for State and TaskState.
        /// </summary>
        public TaskState TaskStatus
        {
            get { return State; }
        }
        public static class Status
        {
            public const TaskState Completed = TaskState.Completed;
        }
        /// <summary>
        /// A task's FinishCallback is called with it once it has finished, succeeded or failed.
        /// </summary>
        public delegate void Callback(DeviceTask task);
        /// <summary>
        /// Finish invokes it on the thread that calls Finish, after State already holds Completed
        /// or Failed. Terminate never invokes it.
        /// </summary>
        public Callback FinishCallback { get; set; }
        /// <summary>
        /// A task fixed in the device stays queued when the device's free tasks are cleared.
        /// </summary>
        public bool IsFixedInDevice { get; set; }

        /// <summary>
        /// The constructor validates and then copies its arguments. It never assigns State, so a
        /// task begins in WaitForTrigger. RequestString and Options may be null, since neither is
        /// checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceTask(Device device, Device.DataType dataType, Type taskType, Trigger taskTrigger, int priority, string description, string requestString, object inData, Device.DataLocation updateLocationAtSucceeded, object options, uint timeout)
        {
            if (device == null) throw new ArgumentNullException("device");
            // Set, Reboot and Exec throw a plain Exception when inData is null; a Get task may
            // pass null.
            if (taskType >= Type.Set) if (inData == null) throw new Exception("DeviceTask.inData is null");
            if (description == null) throw new ArgumentNullException("Description");

            Device = device;
            DataType = dataType;
            TaskType = taskType;
            TaskTrigger = taskTrigger;
            // BackgroundExecution always starts as true whatever the caller wants; change it
            // afterwards through its public setter.
            BackgroundExecution = true;
            Priority = priority;
            Description = description;
            RequestString = requestString;
            InData = inData;
            UpdateLocationAtSucceeded = updateLocationAtSucceeded;
            Options = options;
            Timeout = timeout;
        }

        /// <summary>
        /// DateTime fields start as DateTime.MinValue, so before any setter runs the remaining-time
        /// properties read 0.
        /// </summary>
        private DateTime startDelayTime;
        private DateTime startTime;
        private DateTime finishTime;
        /// <summary>
        /// endDelayTime is shared: StartDelayTimeout and NextStepDelay both write it, so setting
        /// NextStepDelay also changes what StartDelayTimeout reads.
        /// </summary>
        private DateTime endDelayTime;
        private DateTime endStepTimeoutTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Device device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Device.DataType dataType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type taskType;
        private object inData;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object outData;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Device.DataLocation updateLocationAtSucceeded;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object options;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint timeout;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint additionalTimeout;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float repeatInterval;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float additionalRepeatInterval;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Trigger taskTrigger;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int priority;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool backgroundExecution;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string requestString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string requestAtSelect;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string requestAtUnselect;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string fullDescription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool silentMode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TaskState state;
        /// <summary>
        /// Serialises state transitions; State itself is read without it, so the transition methods
        /// recheck State where it matters.
        /// </summary>
        private object stateLocker = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool temporaryRejected;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool executionRestarted;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int stepIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object nextStepTrigger;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object stepTriggerEvent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object stepTriggerValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceTask taskToAddOnCompleted;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceTask taskToAddOnFailed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceTask taskToAddOnTerminateExecution;
        /// <summary>
        /// The three progress fields work together in IsProgressPercentsChange: the step's starting
        /// percentage, the step's share, and the last value reported.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int progressStartStepPercent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int progressPercentsToStep;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int progressLastNotifiedPercents;

        /// <summary>
        /// The setter is private and used only by the constructor, which rejects null.
        /// </summary>
        public Device Device
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return device; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { device = value; }
        }

        public Device.DataType DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dataType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { dataType = value; }
        }

        public Type TaskType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return taskType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { taskType = value; }
        }

        /// <summary>
        /// The public setter lets the input be replaced after construction, so the constructor's
        /// non-null check holds only at creation.
        /// </summary>
        public object InData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return inData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { inData = value; }
        }

        /// <summary>
        /// Start clears it to null and Finish stores the result, so it holds data only after the
        /// task has finished.
        /// </summary>
        public object OutData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return outData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { outData = value; }
        }

        public Device.DataLocation UpdateLocationAtSucceeded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return updateLocationAtSucceeded; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { updateLocationAtSucceeded = value; }
        }

        public object Options
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return options; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { options = value; }
        }

        /// <summary>
        /// Read in milliseconds: IsTimeout compares it with ExecutionTime, which is computed from
        /// TotalMilliseconds.
        /// </summary>
        public uint Timeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return timeout; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { timeout = value; }
        }

        /// <summary>
        /// Start resets it to 0, so any extra allowance applies only to the current run.
        /// </summary>
        public uint AdditionalTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return additionalTimeout; } 
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { additionalTimeout = value; }
        }

        public float RepeatInterval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return repeatInterval; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { repeatInterval = value; }
        }

        public float AdditionalRepeatInterval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return additionalRepeatInterval; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { additionalRepeatInterval = value; }
        }

        public Trigger TaskTrigger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return taskTrigger; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { taskTrigger = value; }
        }
        public int Priority
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return priority; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { priority = value; }
        }

        public bool BackgroundExecution
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return backgroundExecution; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { backgroundExecution = value; }
        }

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return description; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { description = value; }
        }

        public string RequestString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return requestString; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { requestString = value; }
        }

        public string RequestAtSelect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return requestAtSelect; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { requestAtSelect = value; }
        }

        public string RequestAtUnselect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return requestAtUnselect; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { requestAtUnselect = value; }
        }

        public string FullDescription
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fullDescription; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fullDescription = value; }
        }

        /// <summary>
        /// Start resets it to false at the beginning of each run.
        /// </summary>
        public bool SilentMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return silentMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { silentMode = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Returns the device name, a colon and the description, or an empty string if the
            // device field has been set to null.
            return Device == null ? string.Empty : Device.DeviceName + ": " + Description;
        }

        /// <summary>
        /// The setter is private, so only the transition methods below change the state.
        /// </summary>
        public TaskState State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return state; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { state = value; }
        }

        public bool TemporaryRejected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return temporaryRejected; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { temporaryRejected = value; }
        }

        public bool ExecutionRestarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return executionRestarted; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { executionRestarted = value; }
        }
        /// <summary>
        /// Setting it stamps now as the delay start and now plus the value as its end. Reading
        /// returns the whole delay length, not the time left: set to 500 it keeps reading 500 until
        /// NextStepDelay moves the shared end time.
        /// </summary>
        public int StartDelayTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (int)(endDelayTime - startDelayTime).TotalMilliseconds; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { startDelayTime = DateTime.Now; endDelayTime = startDelayTime.AddMilliseconds(value); }
        }
        /// <summary>
        /// Reads the milliseconds left before the step deadline, clamped at 0. For example, set to
        /// 1000, it reads about 700 after 300 ms and 0 from 1000 ms on.
        /// </summary>
        public int StepTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Math.Max(0, (int)(endStepTimeoutTime - DateTime.Now).TotalMilliseconds); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { endStepTimeoutTime = DateTime.Now.AddMilliseconds(value); }
        }
        /// <summary>
        /// Reads the time left until the shared endDelayTime. After Restart(200) it counts down the
        /// remaining part of those 200 ms; setting it replaces that end time.
        /// </summary>
        public int NextStepDelay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Math.Max(0, (int)(endDelayTime - DateTime.Now).TotalMilliseconds); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { endDelayTime = DateTime.Now.AddMilliseconds(value); }
        }
        /// <summary>
        /// Start sets it from its argument, so the caller chooses the step a run begins at.
        /// </summary>
        public int StepIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return stepIndex; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { stepIndex = value; }
        }
        public object NextStepTrigger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return nextStepTrigger; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { nextStepTrigger = value; }
        }
        /// <summary>
        /// Start clears this and StepTriggerValue but not NextStepTrigger, so a configured next
        /// trigger survives into a new run.
        /// </summary>
        public object StepTriggerEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return stepTriggerEvent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { stepTriggerEvent = value; }
        }
        public object StepTriggerValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return stepTriggerValue; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { stepTriggerValue = value; }
        }
        public DeviceTask TaskToAdd_OnCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return taskToAddOnCompleted; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { taskToAddOnCompleted = value; }
        }
        public DeviceTask TaskToAdd_OnFailed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return taskToAddOnFailed; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { taskToAddOnFailed = value; }
        }
        public DeviceTask TaskToAdd_OnTerminateExecution
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return taskToAddOnTerminateExecution; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { taskToAddOnTerminateExecution = value; }
        }

        // Обработка событий, указанных как триггер перехода заданий из состояния TaskState.WaitForTrigger в состояние TaskState.ReadyToExecution
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessTrigger(Trigger trigger, bool mandatoryProcess)
        {
            // Only the task in TaskState.WaitForTrigger state process a trigger
            if (State != TaskState.WaitForTrigger) return;
            // A mismatched trigger is ignored unless mandatoryProcess forces the task to become
            // ready anyway.
            if (this.TaskTrigger != trigger && !mandatoryProcess) return;
            // State is checked again under the lock because a concurrent Terminate may have ended
            // the task after the first, unlocked check.
            lock (stateLocker) if (State == TaskState.WaitForTrigger) State = TaskState.ReadyToExecution;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessApproveTask()
        {
            // Tasks in any state other than WaitForApprove are left unchanged, with no error.
            if (State == TaskState.WaitForApprove)
            {
                lock (stateLocker) State = TaskState.ReadyToExecution;
            }
        }

        /// <summary>
        /// Only a ready task may start, otherwise it throws. Start then clears the per-run fields
        /// and stamps startTime, which ExecutionTime and IsTimeout measure from.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(int stepIndex)
        {
            if (State != TaskState.ReadyToExecution) throw new InvalidOperationException(string.Format("DeviceTask in not correct state (Start: {0}->{1})", State, TaskState.InProgress));

            lock (stateLocker) State = TaskState.InProgress;
            ExecutionRestarted = false;

            StepTriggerEvent = null;
            StepTriggerValue = null;
            SilentMode = false;
            OutData = null;
            StepIndex = stepIndex;

            AdditionalTimeout = 0;
            // startTime is set only here, so later Restart calls do not reset the elapsed time.
            startTime = DateTime.Now;
        }
        /// <summary>
        /// Requires InProgress and keeps both State and startTime, so ExecutionTime and IsTimeout
        /// go on counting from the original Start. Only the start delay is re-armed, and the flag
        /// stays set until the next Start clears it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Restart(int startDelayTimeout)
        {
            if (State != TaskState.InProgress) throw new InvalidOperationException(string.Format("DeviceTask in not correct state (Restart: {0}->{0})", State));
            StartDelayTimeout = startDelayTimeout;

            ExecutionRestarted = true;
        }       

        public int ExecutionTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // WaitForTrigger, WaitForApprove and ReadyToExecution all read 0 because of their
                // position in the enum.
                if (State <= TaskState.ReadyToExecution) return 0;
                if (State == TaskState.InProgress) return (int)new TimeSpan(DateTime.Now.Ticks - startTime.Ticks).TotalMilliseconds;
                // Fixed once finished: a task started at 10:00:00.000 and finished at 10:00:01.250
                // always reads 1250.
                if (State == TaskState.Completed || State == TaskState.Failed) return (int)new TimeSpan(finishTime.Ticks - startTime.Ticks).TotalMilliseconds;
                // Terminated also reads 0, since a terminated task never started.
                return 0;
            }
        }

        public bool IsTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ExecutionTime >= (long)Timeout + AdditionalTimeout; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Finish(bool succeeded, object outData)
        {
            // A second Finish throws because State is no longer InProgress, so a task can be
            // finished only once.
            if (State != TaskState.InProgress) throw new InvalidOperationException(string.Format("DeviceTask in not correct state (Finish: {0}->{1})", State, succeeded ? TaskState.Completed : TaskState.Failed));
            OutData = outData;
            finishTime = DateTime.Now;
            // OutData and finishTime are written before the state switch, so anyone who sees
            // Completed or Failed also sees the result and a fixed ExecutionTime.
            lock (stateLocker) State = succeeded ? TaskState.Completed : TaskState.Failed;
            // The callback runs last. If it throws, the exception reaches the caller of Finish
            // after the state has already changed.
            FinishCallback?.Invoke(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Terminate()
        {
            // Only a task still waiting for its trigger can be terminated; other states are left
            // as they are, and FinishCallback is not called.
            lock (stateLocker) if (State == TaskState.WaitForTrigger) State = TaskState.Terminated;
        }

        public int ProgressStartStepPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return progressStartStepPercent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { progressStartStepPercent = value; }
        }

        public int ProgressPercentsToStep
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return progressPercentsToStep; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { progressPercentsToStep = value; }
        }

        public int ProgressLastNotifiedPercents
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return progressLastNotifiedPercents; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { progressLastNotifiedPercents = value; }
        }

        /// <summary>
        /// Adds the step's share to the step's starting percent and rounds half up by adding 0.5
        /// before truncating. For example, start 20, stepProgress 0.5 and stepSize 30 give 35.0, so
        /// 35; a total of 34.6 gives 35 as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsProgressPercentsChange(double stepProgress, double stepSize, out int progressPercents)
        {
            double allProgress = ProgressStartStepPercent + stepProgress * stepSize;
            progressPercents = (int)(allProgress + 0.5);

            // The new value is stored even when it is unchanged, so a repeated call with the same
            // inputs returns false. On the first call the stored value is 0, so a result of 0
            // reports no change.
            bool is_changed = ProgressLastNotifiedPercents != progressPercents;
            ProgressLastNotifiedPercents = progressPercents;
            return is_changed;
        }
    }
}
