using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MelreLor.Tests
{
    /// <summary>
    /// The main window as a user drives it: the catalogue lists, the sample provider, the settings
    /// panel and Apply; and its queue of device events.
    /// </summary>
    public class FormMainTests : MainWindowTest
    {
        /// <summary>
        /// Event handlers and protected members are reached by name through reflection with these
        /// flags.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly FormMain form = new FormMain();

        public FormMainTests()
        {
            // Every test drives a shown window; Dispose closes and disposes it before the base
            // cleanup runs.
            form.Show();
        }

        public override void Dispose()
        {
            form.Close();
            form.Dispose();
            base.Dispose();
        }

        private T Field<T>(string name)
        {
            return Field<T>(form, name);
        }

        /// <summary>
        /// Selecting a row does not activate it, so the handler named list + "_ItemActivate" is
        /// invoked directly. The list argument must be the field's exact name, and Single throws
        /// unless exactly one row has that text.
        /// </summary>
        private void Choose(string list, string text)
        {
            ListView listView = Field<ListView>(list);
            listView.Items.Cast<ListViewItem>().Single(x => x.Text == text).Selected = true;
            typeof(FormMain).GetMethod(list + "_ItemActivate", Private).Invoke(form, new object[] { listView, EventArgs.Empty });
        }

        /// <summary>
        /// Pumps messages until the condition holds or the time runs out. The final call re-checks
        /// the condition, so a false result means a timeout. The 10 ms sleep keeps the loop from
        /// spinning.
        /// </summary>
        internal static bool Pump(Func<bool> until, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// Depth-first, each parent before its children; the control itself is not included.
        /// </summary>
        internal static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        [Fact]
        public void AVehicleIsChosenTheSampleDeviceConnectsAndAppliedSettingsReachIt()
        {
            // The catalogue lists manufacturers in this order, with General first.
            Assert.Equal(new[] { "General", "Peugeot", "Citroen" }, Field<ListView>("listViewManuf").Items.Cast<ListViewItem>().Select(x => x.Text));
            Choose("listViewManuf", "Peugeot");
            Choose("listViewModel", "308");
            // The manufacturer link empties the modification list. Choosing 308 again refills it.
            typeof(FormMain).GetMethod("linkLabelManuf_LinkClicked", Private).Invoke(form, new object[] { null, null });
            Assert.Empty(Field<ListView>("listViewModif").Items);
            Choose("listViewModel", "308");
            Choose("listViewModif", "308-1");
            Assert.True(Field<Panel>("panelWork").Visible);
            Assert.Equal("308-1", form.settings.Modification.Id);

            Field<ToolStripButton>("toolStripButtonStartConnection").PerformClick();
            Panel panelSettings = Field<Panel>("panelSettings");
            // Two devices must arrive; the one from the sample provider is picked out below.
            Assert.True(Pump(() => form.settings.Devices.Count == 2 && Field<ToolStripLabel>("toolStripLabelConnectionState").Text == "Connected"));
            Device device = form.settings.Devices.Keys.Single(x => x.Provider is SampleDeviceProvider);
            TabControl tabs = Field<TabControl>("tabControlExtraDevices");
            // Each device tab carries its device in Tag.
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag == device);
            // The settings panel is filled only once its value links appear.
            Assert.True(Pump(() => All(panelSettings).OfType<LinkLabel>().Any()));

            // Siren volume: Low to High through the panel's selector.
            ParametersPanel panel = All(panelSettings).OfType<ParametersPanel>().Single();
            Label name = All(panel).OfType<Label>().Single(x => x.Text == "Siren volume");
            // A value link sits on the same row as its name label, so both share the same Top.
            LinkLabel value = All(panel).OfType<LinkLabel>().Single(x => x.Top == name.Top);
            // OnClick is protected, so it is invoked through reflection; this opens the value
            // selector.
            typeof(Control).GetMethod("OnClick", Private).Invoke(value, new object[] { EventArgs.Empty });
            RadioButton high = All(panel).OfType<RadioButton>().Single(x => x.Text == "High");
            typeof(Control).GetMethod("OnClick", Private).Invoke(high, new object[] { EventArgs.Empty });
            // Choosing High writes 0x02 into byte 0x11 of the local settings at once, before
            // Apply.
            Assert.Equal(0x02, ((byte[])device.GetData(Device.DataType.Data_Settings))[0x11]);
            DeviceTask write = device.Tasks.Single(x => x.TaskType == DeviceTask.Type.Set);
            // The write waits as a queued Set task until Apply triggers it.
            Assert.Equal(DeviceTask.TaskState.WaitForTrigger, write.State);

            Field<Button>("buttonApplyAll").PerformClick();
            // After Apply the task must both complete and leave the device's task list.
            Assert.True(Pump(() => write.State == DeviceTask.TaskState.Completed && device.Tasks.Length == 0));
            Assert.True(Pump(() => Field<StatusStrip>("statusStripTask").Visible));

            // The same button toggles, so a second click disconnects.
            Field<ToolStripButton>("toolStripButtonStartConnection").PerformClick();
            Assert.True(Pump(() => form.settings.Devices.Count == 0));
            // With no devices left, only the "-" placeholder tab remains.
            Assert.Equal(new[] { "-" }, Field<TabControl>("tabControlExtraDevices").TabPages.Cast<TabPage>().Select(x => x.Text));
        }

        [Fact]
        public void ADeviceRemovedBeforeItsArrivalIsHandledNeverReachesTheWindow()
        {
            SampleDeviceProvider provider = Field<SampleDeviceProvider>("sampleProvider");
            // The arrival is awaited without pumping, so the window's own arrival handling is
            // still pending when the disconnect click comes.
            var arrived = new ManualResetEventSlim();
            provider.OnDeviceArrival += d => arrived.Set();
            ToolStripButton connect = Field<ToolStripButton>("toolStripButtonStartConnection");
            connect.PerformClick();
            Assert.True(arrived.Wait(5000));
            connect.PerformClick();

            // Pumps for the full 5 s so that any queued arrival and removal both run before
            // checking.
            Pump(() => false, 5000);
            Assert.Empty(form.settings.Devices);
            Assert.Equal(new[] { "-" }, Field<TabControl>("tabControlExtraDevices").TabPages.Cast<TabPage>().Select(x => x.Text));
        }

        /// <summary>
        /// Static, because Record must be a static method to be bound through
        /// Delegate.CreateDelegate. The list is cleared before each use.
        /// </summary>
        private static readonly List<object> Handled = new List<object>();
        private static void Record<T>(T selectorEvent)
        {
            Handled.Add(selectorEvent);
        }

        [Fact]
        public void QueuedEventsAreHandledByPriorityThenInArrivalOrder()
        {
            Type queueType = typeof(FormMain).GetNestedType("DeviceSelectorEvents", BindingFlags.NonPublic);
            Type eventType = queueType.GetNestedType("DeviceSelectorEvent");
            Type kind = queueType.GetNestedType("EventType");
            // The queue type is private, so the non-public constructor is allowed.
            object queue = Activator.CreateInstance(queueType, true);
            MethodInfo add = queueType.GetMethod("Add");
            // Arguments are the event kind, its Param and its priority. "urgent" is added second,
            // with the higher priority.
            add.Invoke(queue, new object[] { Enum.Parse(kind, "SelectObject"), "first", 0 });
            add.Invoke(queue, new object[] { Enum.Parse(kind, "SelectObject"), "urgent", 1 });
            add.Invoke(queue, new object[] { Enum.Parse(kind, "SelectObject"), "second", 0 });

            Handled.Clear();
            // The event type is private, so Action<DeviceSelectorEvent> and
            // Record<DeviceSelectorEvent> are built at runtime.
            Delegate handler = Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(eventType),
                typeof(FormMainTests).GetMethod("Record", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(eventType));
            queueType.GetMethod("Process").Invoke(queue, new object[] { handler });

            // Higher priority goes first; equal priorities keep their arrival order.
            Assert.Equal(new[] { "urgent", "first", "second" }, Handled.Select(x => eventType.GetField("Param").GetValue(x)));
        }
    }
}
