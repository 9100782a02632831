using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using DataType = MelreLor.Device.DataType;
using DataLocation = MelreLor.Device.DataLocation;
using TaskState = MelreLor.DeviceTask.TaskState;

namespace MelreLor.Tests
{
    public class DeviceCoreTests
    {
        /// <summary>
        /// The id bytes 0x01, 0xAB become the UniqueID "01AB" checked in
        /// ConnectingShowsTheObjectIdAndStoresItAsObjectName. The serial "S1" is what DeviceName
        /// and ToString fall back to.
        /// </summary>
        static Device NewDevice(string serial = "S1")
        {
            return new Device(null, serial, new byte[] { 0x01, 0xAB });
        }

        /// <summary>
        /// Get tasks carry no data and every other type carries a one-byte array. Options ("opts")
        /// and timeout go in fixed places so AddTaskPassesOptionsAndTimeoutInTheirPlaces can tell a
        /// swap.
        /// </summary>
        static DeviceTask Queue(Device device, DataType dataType, DeviceTask.Type type = DeviceTask.Type.Get, int priority = 0,
            DeviceTask.Trigger trigger = DeviceTask.Trigger.Immidiatelly, bool removeSame = false, uint timeout = 10000,
            DataLocation location = DataLocation.Undefined)
        {
            return device.AddTask(dataType, type, trigger, priority, "task", null, type == DeviceTask.Type.Get ? null : new byte[1],
                location, "opts", timeout, removeSame);
        }

        /// <summary>
        /// Keeps every five-argument OnUpdateData call in the order raised, so tests can compare
        /// the whole sequence.
        /// </summary>
        class Recorder
        {
            public readonly List<(Device, DataType, DataLocation, object, bool)> Updates = new List<(Device, DataType, DataLocation, object, bool)>();
            public void Handler(Device d, DataType t, DataLocation l, object v, bool remove) { Updates.Add((d, t, l, v, remove)); }
        }

        [Fact]
        public void DataStoreRaisesTheFiveArgumentUpdateForEveryStoredOrRemovedValue()
        {
            Device device = NewDevice();
            var rec = new Recorder();
            device.OnUpdateData += rec.Handler;

            device.SetData(DataType.Data_Settings, DataLocation.Device, "abc");
            device.RemoveData(DataType.Data_Settings);
            device.RemoveData(DataType.Data_Settings); // nothing left: no event
            // Refreshing the exchange timestamp also raises an update, with DataType.None, no
            // location and a null value.
            device.UpdateLastExchangeTimestamp();

            // A removal reports DataLocation.Undefined and remove = true, but still passes the
            // value that was removed.
            Assert.Equal(new[]
            {
                (device, DataType.Data_Settings, DataLocation.Device, (object)"abc", false),
                (device, DataType.Data_Settings, DataLocation.Undefined, (object)"abc", true),
                (device, DataType.None, DataLocation.Undefined, (object)null, false),
            }, rec.Updates);
            Assert.Empty(device.DataTypes);
            Assert.NotEqual(DeviceInfoProvider.EmptyTimestamp, device.LastExchangeTimestamp);
        }

        /// <summary>
        /// The device-side processor returns false, so the value is dropped. The local one returns
        /// true but clears dataUpdated, so the value is stored without an event.
        /// </summary>
        class RejectingDevice : Device
        {
            public RejectingDevice() : base(null, "R", new byte[] { 2 }) { }
            protected override bool SetDeviceDataProcessor(DataType dataType, object value, ref bool dataUpdated)
            {
                return false;
            }
            protected override bool SetLocalDataProcessor(DataType dataType, object value, ref bool dataUpdated)
            {
                dataUpdated = false;
                return true;
            }
        }

        [Fact]
        public void ProcessorsDropOrSilenceValuesAndUndefinedBypassesThem()
        {
            Device device = new RejectingDevice();
            var rec = new Recorder();
            device.OnUpdateData += rec.Handler;

            device.SetData(DataType.Data_Log, DataLocation.Device, 1);      // dropped
            device.SetData(DataType.Data_Status, DataLocation.Local, 2);    // stored silently
            // DataLocation.Undefined goes past both processors, so this is the only call that both
            // stores and raises an update.
            device.SetData(DataType.Data_BootCount, DataLocation.Undefined, 3);

            // DataTypes has no set order, so it is sorted before comparing.
            Assert.Equal(new[] { DataType.Data_BootCount, DataType.Data_Status }, device.DataTypes.OrderBy(t => t).ToArray());
            Assert.Equal(DataType.Data_BootCount, Assert.Single(rec.Updates).Item2);
        }

        [Fact]
        public void ConnectingShowsTheObjectIdAndStoresItAsObjectName()
        {
            Device device = NewDevice();
            Assert.Equal("01AB", device.UniqueID);
            Assert.Equal("S1", device.DeviceName);

            // The object id replaces the serial as DeviceName until disconnect and is also stored
            // as ID_ObjectName.
            device.MarkDeviceAsConnected("OBJ7");
            Assert.Equal("OBJ7", device.DeviceName);
            Assert.Equal("OBJ7", device.GetData(DataType.ID_ObjectName));

            device.MarkDeviceAsDisconnected();
            Assert.Equal("S1", device.ToString());
        }

        [Fact]
        public void AddTaskPassesOptionsAndTimeoutInTheirPlaces()
        {
            Device device = NewDevice();
            DeviceTask task = Queue(device, DataType.Data_Settings, timeout: 1234);
            Assert.Equal("opts", task.Options);
            Assert.Equal(1234u, task.Timeout);
            Assert.Equal("S1: task", task.ToString());
        }

        [Fact]
        public void SameProfileTaskQueuedWithRemoveTheSameTasksCancelsTheEarlierOne()
        {
            Device device = NewDevice();
            var added = new List<DeviceTask>();
            device.OnAddTask += added.Add;

            // first and second share data type and task type, so queuing second with removeSame
            // flags first. otherProfile differs in type and stays unflagged.
            DeviceTask first = Queue(device, DataType.Data_Settings, DeviceTask.Type.Set);
            DeviceTask otherProfile = Queue(device, DataType.Data_Settings, DeviceTask.Type.Get);
            DeviceTask second = Queue(device, DataType.Data_Settings, DeviceTask.Type.Set, removeSame: true);

            Assert.NotNull(first.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess));
            Assert.Null(otherProfile.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess));
            Assert.Null(second.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess));
            // Cancelling only sets a flag: all three tasks stay queued and each raised OnAddTask.
            Assert.Equal(new[] { first, otherProfile, second }, device.Tasks);
            Assert.Equal(new[] { first, otherProfile, second }, added);
        }

        [Fact]
        public void CompletedAndDeletedTasksAreNotCancelledByALaterSameProfileTask()
        {
            Device device = NewDevice();
            DeviceTask done = Queue(device, DataType.Data_Log);
            // Taken all the way to Completed, so the later removeSame task must skip it.
            done.ProcessTrigger(DeviceTask.Trigger.Immidiatelly, false);
            done.Start(0);
            done.Finish(true, null);
            DeviceTask deleted = Queue(device, DataType.Data_Log);
            device.RemoveTask(deleted);

            Queue(device, DataType.Data_Log, removeSame: true);

            Assert.Null(done.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess));
            Assert.Null(deleted.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess));
        }

        [Fact]
        public void RemoveTaskBeforeAnyTaskIsQueuedFlagsTheTask()
        {
            Device device = NewDevice();
            // Built directly and never passed to AddTask; RemoveTask must still flag it as deleted
            // and raise OnRemoveTask.
            DeviceTask task = new DeviceTask(device, DataType.Data_Log, DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "t", null, null, DataLocation.Undefined, null, 10);
            var removed = new List<DeviceTask>();
            device.OnRemoveTask += removed.Add;

            device.RemoveTask(task);

            Assert.Equal(true, task.GetAppField(DeviceTask.DeviceTaskAppField.System_WasDeleted));
            Assert.Equal(new[] { task }, removed);
        }

        [Fact]
        public void ClearFreeTasksKeepsTasksFixedInTheDevice()
        {
            Device device = NewDevice();
            DeviceTask free = Queue(device, DataType.Data_Log);
            DeviceTask fixedTask = Queue(device, DataType.Data_Status);
            // IsFixedInDevice is what keeps a task through ClearFreeTasks.
            fixedTask.IsFixedInDevice = true;

            device.ClearFreeTasks();

            Assert.Equal(new[] { fixedTask }, device.Tasks);
        }

        [Fact]
        public void TaskMovesThroughTriggerStartAndFinish()
        {
            Device device = NewDevice();
            DeviceTask task = Queue(device, DataType.Data_Settings, trigger: DeviceTask.Trigger.AtApply);

            // A task still waiting for its trigger cannot start.
            Assert.Throws<InvalidOperationException>(() => task.Start(0));
            device.ProcessTaskTrigger(DeviceTask.Trigger.Immidiatelly, DataType.Data_Settings, false); // other trigger
            device.ProcessTaskTrigger(DeviceTask.Trigger.AtApply, DataType.Data_Log, false);            // other data
            Assert.Equal(TaskState.WaitForTrigger, task.State);

            device.ProcessTaskTrigger(DeviceTask.Trigger.AtApply, DataType.Data_Settings, false);
            Assert.Equal(TaskState.ReadyToExecution, task.State);
            task.Terminate();                                   // only a waiting task terminates
            Assert.Equal(TaskState.ReadyToExecution, task.State);

            // The step index given to Start is kept as StepIndex.
            task.Start(2);
            Assert.Equal(2, task.StepIndex);
            task.Finish(true, "out");
            Assert.Equal(TaskState.Completed, task.TaskStatus);
            Assert.Equal("out", task.OutData);
            // A finished task cannot be finished again.
            Assert.Throws<InvalidOperationException>(() => task.Finish(false, null));
        }

        [Fact]
        public void MandatoryTriggerReleasesAnyWaitingTaskAndTerminateStopsOne()
        {
            Device device = NewDevice();
            DeviceTask released = Queue(device, DataType.Data_Log, trigger: DeviceTask.Trigger.AtApply);
            DeviceTask stopped = Queue(device, DataType.Data_Status);

            // Mandatory = true releases the AtApply task although the trigger passed is
            // Immidiatelly.
            device.ProcessTaskTrigger(DeviceTask.Trigger.Immidiatelly, DataType.Data_Log, true);
            // Once terminated, neither a mandatory trigger nor an approval brings the task back.
            stopped.Terminate();
            stopped.ProcessTrigger(DeviceTask.Trigger.Immidiatelly, true);
            stopped.ProcessApproveTask();

            Assert.Equal(TaskState.ReadyToExecution, released.State);
            Assert.Equal(TaskState.Terminated, stopped.State);
        }

        [Fact]
        public void TaskTimesOutAfterTimeoutPlusAdditionalTimeout()
        {
            Device device = NewDevice();
            DeviceTask task = Queue(device, DataType.Data_Log, timeout: 30);
            Assert.False(task.IsTimeout); // not started: execution time 0
            task.ProcessTrigger(DeviceTask.Trigger.Immidiatelly, false);
            task.Start(0);
            // The 60 ms sleep outlasts the timeout of 30 alone but not 30 plus the 100000 added
            // here. Clearing AdditionalTimeout makes the same elapsed time a timeout.
            task.AdditionalTimeout = 100000;
            Thread.Sleep(60);
            Assert.False(task.IsTimeout);
            task.AdditionalTimeout = 0;
            Assert.True(task.IsTimeout);
        }

        [Fact]
        public void ProgressIsReportedOnlyWhenThePercentChanges()
        {
            Device device = NewDevice();
            DeviceTask task = Queue(device, DataType.Data_Log);
            task.ProgressStartStepPercent = 40;
            // 40 + 0.5 × 30 = 55 is reported. 40 + 0.49 × 30 = 54.7 comes out as the same 55, so
            // no change is reported.
            Assert.True(task.IsProgressPercentsChange(0.5, 30, out int p));
            Assert.Equal(55, p);
            Assert.False(task.IsProgressPercentsChange(0.49, 30, out p));
        }

        [Fact]
        public void NextTaskIsTheHighestPriorityReadyTaskNotDelayedOrCancelled()
        {
            Device device = NewDevice();
            DeviceTask low = Queue(device, DataType.Data_Log, priority: 1);
            DeviceTask waiting = Queue(device, DataType.Data_Status, priority: 9, trigger: DeviceTask.Trigger.AtApply);
            DeviceTask high = Queue(device, DataType.Data_Licenses, priority: 5);
            DeviceTask cancelled = Queue(device, DataType.Data_BootCount, priority: 8);
            DeviceTask delayed = Queue(device, DataType.Data_CoreStatus, priority: 7);
            // The AtApply task gets no trigger and stays waiting despite its priority 9. Priority
            // 8 is skipped as cancelled and 7 for its step delay, so 5 beats 1.
            foreach (DataType t in new[] { DataType.Data_Log, DataType.Data_Licenses, DataType.Data_BootCount, DataType.Data_CoreStatus })
                device.ProcessTaskTrigger(DeviceTask.Trigger.Immidiatelly, t, false);
            cancelled.SetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess, true);
            delayed.NextStepDelay = 60000;

            Assert.Same(high, device.GetNextTask());
            high.Start(0);
            // A restart with a delay takes high out of the choice, leaving low.
            high.Restart(60000);
            Assert.Same(low, device.GetNextTask());
        }

        // Exposes the provider's protected task and device handling to the tests.
        class TestProvider : DeviceProvider
        {
            public void Update(Device d, out Device live) { UpdateDevices(d, out live); }
            public void Remove(Device d) { RemoveDevice(d); }
            public void Publish(ProviderState s, int p, string m) { PublishProviderState(s, p, m); }
            public void PublishLast(ProviderState s, string m) { PublishLastProviderProgress(s, m); }
            public void Before() { ProcessTasks_BeforeExecution(); }
            public void After() { ProcessTasks_AfterExecution(); }
            public DeviceTask Next() { return GetNextTask(); }
            public void Progress(DeviceTask t, int p) { NotifyTaskProgress(t, p, "m"); }
            /// <summary>
            /// Only Get tasks count as supported, so every Set task shows up in
            /// GetUnsupportedTasks.
            /// </summary>
            public override bool IsTaskSupported(DeviceTask task) { return task.TaskType == DeviceTask.Type.Get; }
        }

        [Fact]
        public void ProviderPublishesStateWithItselfAndKeepsTheLastProgress()
        {
            var provider = new TestProvider();
            var seen = new List<(DeviceProvider, DeviceProvider.ProviderState, int, string)>();
            provider.OnChangeProviderState += (p, s, n, m) => seen.Add((p, s, n, m));

            provider.Publish(DeviceProvider.ProviderState.Searching, 40, "searching");
            // PublishLast keeps the last percent (40). A null message keeps the last message too,
            // while a given one replaces it.
            provider.PublishLast(DeviceProvider.ProviderState.Connected, null);
            provider.PublishLast(DeviceProvider.ProviderState.Stopped, "stopped");

            Assert.Equal(DeviceProvider.ProviderState.Stopped, provider.State);
            Assert.Equal(new[]
            {
                ((DeviceProvider)provider, DeviceProvider.ProviderState.Searching, 40, "searching"),
                (provider, DeviceProvider.ProviderState.Connected, 40, "searching"),
                (provider, DeviceProvider.ProviderState.Stopped, 40, "stopped"),
            }, seen);
        }

        [Fact]
        public void ProviderMergesKnownDevicesAndAnnouncesArrivalAndRemoval()
        {
            var provider = new TestProvider();
            var arrived = new List<Device>();
            var removed = new List<Device>();
            provider.OnDeviceArrival += arrived.Add;
            provider.OnDeviceRemoved += removed.Add;

            Device first = new Device(provider, "S1", new byte[] { 1 });
            provider.Update(first, out Device live);
            first.MarkDeviceAsConnected("OBJ");
            Queue(first, DataType.Data_Log);

            // Same serial and id as first: Update merges it into first instead of announcing a
            // second device, and its fresh data is copied across.
            Device again = new Device(provider, "S1", new byte[] { 1 });
            again.SetData(DataType.Data_Status, DataLocation.Device, "fresh");
            provider.Update(again, out Device live2);

            Assert.Same(first, live);
            Assert.Same(first, live2);
            Assert.Equal("fresh", first.GetData(DataType.Data_Status));
            Assert.Equal(new[] { first }, arrived);

            // The ESM filter does not match this plain Device, so only the ALL_DEVICES call sets
            // the value.
            provider.SetData("OBJ", new[] { Device.DeviceType.ESM }, DataType.Data_Log, DataLocation.Local, "skipped");
            provider.SetData("OBJ", new[] { Device.DeviceType.ALL_DEVICES }, DataType.Data_Log, DataLocation.Local, "set");
            Assert.Equal("set", first.GetData(DataType.Data_Log));
            provider.RemoveData("OBJ", new[] { Device.DeviceType.ALL_DEVICES }, DataType.Data_Log);
            Assert.DoesNotContain(DataType.Data_Log, first.DataTypes);

            // Removing disconnects the device, drops its tasks and raises OnDeviceRemoved.
            provider.Remove(first);
            Assert.False(first.Connected);
            Assert.Empty(first.Tasks);
            Assert.Equal(new[] { first }, removed);

            // Back after its removal: announced again.
            provider.Update(again, out live);
            Assert.Equal(new[] { first, again }, arrived);
        }

        [Fact]
        public void ProviderListsUnsupportedTasksOfAnObject()
        {
            var provider = new TestProvider();
            Device device = new Device(provider, "S1", new byte[] { 1 });
            provider.Update(device, out _);
            device.MarkDeviceAsConnected("OBJ");
            Queue(device, DataType.Data_Log);
            DeviceTask set = Queue(device, DataType.Data_Settings, DeviceTask.Type.Set);

            Assert.Equal(new[] { set }, provider.GetUnsupportedTasks("OBJ"));
            Assert.Empty(provider.GetUnsupportedTasks("OTHER"));
            Assert.Empty(provider.GetTasksForApprove("OBJ"));
        }

        [Fact]
        public void ProviderRunsACompletedTaskThroughToItsFollowUp()
        {
            var provider = new TestProvider();
            Device device = new Device(provider, "S1", new byte[] { 1 });
            provider.Update(device, out _);
            var rec = new Recorder();
            device.OnUpdateData += rec.Handler;
            // Queued first so the removeSame task below flags it. Before then terminates it
            // instead of running it.
            DeviceTask cancelled = Queue(device, DataType.Data_Settings, DeviceTask.Type.Set);
            DeviceTask task = Queue(device, DataType.Data_Settings, DeviceTask.Type.Set, removeSame: true, location: DataLocation.Device);
            DeviceTask followUp = new DeviceTask(device, DataType.Data_Log, DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "next", null, null, DataLocation.Undefined, null, 10);
            task.TaskToAdd_OnCompleted = followUp;

            // Before releases the Immidiatelly tasks, so Next returns the task without an explicit
            // trigger.
            provider.Before();
            Assert.Same(task, provider.Next());
            task.Start(0);
            task.Finish(true, "written");
            // A completed Set to DataLocation.Device stores OutData with one update. It replaces
            // the finished and cancelled tasks by the follow-up.
            provider.After();

            Assert.Equal(TaskState.Terminated, cancelled.State);
            Assert.Equal("written", device.GetData(DataType.Data_Settings));
            Assert.Equal(new[] { followUp }, device.Tasks);
            Assert.Equal(DataType.Data_Settings, Assert.Single(rec.Updates).Item2);
        }

        [Fact]
        public void ProviderFailsATimedOutTaskWithAnErrorAndQueuesItsFailureTask()
        {
            var provider = new TestProvider();
            Device device = new Device(provider, "S1", new byte[] { 1 });
            provider.Update(device, out _);
            var progress = new List<(int, string, bool)>();
            provider.OnChangeTaskProgress += (t, p, m, e) => progress.Add((p, m, e));
            DeviceTask task = Queue(device, DataType.Data_Log, timeout: 20);
            DeviceTask onFailed = new DeviceTask(device, DataType.Data_Status, DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "f", null, null, DataLocation.Undefined, null, 10);
            task.TaskToAdd_OnFailed = onFailed;

            provider.Before();
            provider.Next().Start(0);
            // The same percent twice is reported once.
            provider.Progress(task, 30);
            provider.Progress(task, 30);
            Thread.Sleep(50);
            // The 50 ms sleep outlasts the timeout of 20. After fails the task, reports the last
            // percent negated (-30) as an error with "Timeout", and queues TaskToAdd_OnFailed.
            provider.After();

            Assert.Equal(TaskState.Failed, task.State);
            Assert.Equal(new[] { (30, "m", false), (-30, "Timeout", true) }, progress);
            Assert.Equal(new[] { onFailed }, device.Tasks);
        }

        [Fact]
        public void ProviderRestartsARepeatingTaskAfterItsInterval()
        {
            var provider = new TestProvider();
            Device device = new Device(provider, "S1", new byte[] { 1 });
            provider.Update(device, out _);
            var repeated = new List<DeviceTask>();
            provider.OnRepeatTask += repeated.Add;
            DeviceTask task = Queue(device, DataType.Data_Status, timeout: 1000);
            // Next returns null right after After, so the 0.2 interval has not passed yet; the 300
            // ms sleep does outlast it.
            task.RepeatInterval = 0.2f;

            provider.Before();
            provider.Next().Start(0);
            provider.After();

            Assert.Equal(new[] { task }, repeated);
            // A repeating task is not finished by After: it raises OnRepeatTask and stays
            // InProgress.
            Assert.Equal(TaskState.InProgress, task.State);
            Assert.Null(provider.Next());       // waiting for the interval
            Thread.Sleep(300);
            Assert.Same(task, provider.Next());
        }

        class PanelDevice : Device
        {
            public PanelDevice() : base(null, "P1", new byte[] { 3 }) { }
            public override void CreateServicePanel(DeviceService service)
            {
                service.CreateUnopenableService("Control", 0xFF_0002, 0xFF, false, typeof(TestPanel), Priority.High);
                service.CreateUnopenableService("State", 0xFF_000C, 0x6F_FF7B, true, typeof(TestPanel), Priority.Low);
            }
        }
        class TestPanel : UserControl
        {
            public readonly Device Device;
            public TestPanel(Device device) { Device = device; }
        }

        [Fact]
        public void ServiceWindowShowsATabPerRegisteredPanelBuiltWithTheDevice()
        {
            var device = new PanelDevice();
            using (var service = new DeviceService(device))
            {
                TabControl tabs = service.Controls.OfType<TabControl>().Single();
                Assert.Equal(new[] { "Control", "State" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                // Each tab's panel must be built with the device that opened the window.
                Assert.All(tabs.TabPages.Cast<TabPage>(), p => Assert.Same(device, ((TestPanel)p.Controls[0]).Device));
            }
        }

        [Fact]
        public void FirmwareVersionsWhoseIdsDifferInLengthCompareInvalid()
        {
            var version = new FWVersion { fwID = System.Text.Encoding.ASCII.GetBytes("SAMPLE_____"), majorVersion = 2 };
            var shorter = new FWVersion { fwID = System.Text.Encoding.ASCII.GetBytes("SAMPLE"), majorVersion = 3 };
            // The ids are 11 and 6 bytes long, so the result is Invalid both ways whatever the
            // major versions.
            Assert.Equal(FWVersion.ComparisionResult.Invalid, shorter.CompareToVersion(version));
            Assert.Equal(FWVersion.ComparisionResult.Invalid, version.CompareToVersion(shorter));
        }

        [Fact]
        public void FloatValuesStayFloatThroughOldFirmwareScalingAndNaN()
        {
            var yesNo = new Dictionary<float, string> { { 0f, "No" }, { 2f, "Yes" } };
            // The dictionary keys are floats, so the value must stay float through the scaling
            // with the old-firmware checker to find its entry. NaN ends up on the 0 entry.
            Assert.Equal("Yes (2)", new Processor(typeof(float), valK: 2f, dictionary: yesNo, versionChecker: (v, min) => false).ToString(1000000f, null));
            Assert.Equal("No (0)", new Processor(typeof(float), dictionary: yesNo).ToString(float.NaN, null));
        }
    }
}
