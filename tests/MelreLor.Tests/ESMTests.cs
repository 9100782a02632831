using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PortAPILib;
using Xunit;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// An ESM module on USB (the simulated module behind the PortAPILib stand-in) in the main
    /// window: connecting, its settings written, a write cancelled, plug notices; and the
    /// provider's flash reads and writes.
    /// </summary>
    public class ESMTests : MainWindowTest
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly FormMain form = new FormMain();

        public ESMTests()
        {
            // Flash byte 0x11 holds "Siren volume": 0x01 shows as Medium and 0x02 as High in the
            // tests below.
            CoSiDevice.Flash[0x11] = 0x01;
            form.Show();
        }

        public override void Dispose()
        {
            form.Close();
            form.Dispose();
            // Plugged is static; restored so the next test finds the module.
            CoSiDevice.Plugged = true;
            base.Dispose();
        }

        private T Field<T>(string name)
        {
            return Field<T>(form, name);
        }

        private static void Click(Control control)
        {
            // LinkLabel and RadioButton have no PerformClick, so the protected OnClick is called
            // directly.
            typeof(Control).GetMethod("OnClick", Private).Invoke(control, new object[] { EventArgs.Empty });
        }

        private ESMDevice Module
        {
            // Null while no module is connected.
            get { return form.settings.Devices.Keys.OfType<ESMDevice>().SingleOrDefault(); }
        }

        private TabPage[] ModuleTabs
        {
            get { return Field<TabControl>("tabControlExtraDevices").TabPages.Cast<TabPage>().Where(x => x.Tag is ESMDevice).ToArray(); }
        }

        /// <summary>Connects, and shows the module's settings panel.</summary>
        private ESMDevice Connect()
        {
            Field<ToolStripButton>("toolStripButtonStartConnection").PerformClick();
            Assert.True(Pump(() => Module != null));
            Field<TabControl>("tabControlExtraDevices").SelectedTab = ModuleTabs.Single();
            Assert.True(Pump(() => All(Field<Panel>("panelSettings")).OfType<ParametersPanel>().Any()));
            return Module;
        }

        private LinkLabel SettingValue(string name)
        {
            ParametersPanel panel = All(Field<Panel>("panelSettings")).OfType<ParametersPanel>().Single();
            Label label = All(panel).OfType<Label>().Single(x => x.Text == name);
            // A setting's value is the link on the same row (same Top) as its label.
            return All(panel).OfType<LinkLabel>().Single(x => x.Top == label.Top);
        }

        [Fact]
        public void ConnectBringsTheModuleWithItsInfoAndTheSettingsOfItsFlash()
        {
            ESMDevice device = Connect();

            Assert.Equal("ESM-0001", ModuleTabs.Single().Text);
            Assert.Contains(Field<ToolStripDropDownButton>("toolStripDropDownButtonObject").DropDownItems.Cast<ToolStripItem>(), x => x.Tag == device && x.Text == "ESM-0001");
            FWVersion version = (FWVersion)device.GetData(Device.DataType.Version_Firmware);
            Assert.Equal("ESM________ 01.05.12.04.24", version.ToString());
            Assert.Equal(CoSiDevice.BuildIndex, version.buildIndex);
            Assert.Equal(CoSiDevice.GUID, device.GUID);
            Assert.Equal("Medium", SettingValue("Siren volume").Text);
        }

        [Fact]
        public void AnAppliedParameterIsWrittenToTheModulesFlashAndReadBack()
        {
            Connect();
            Click(SettingValue("Siren volume"));
            Click(All(Field<Panel>("panelSettings")).OfType<RadioButton>().Single(x => x.Text == "High"));
            // Choosing a value changes nothing in the flash until it is applied.
            Assert.Equal(0x01, CoSiDevice.Flash[0x11]);

            Field<Button>("buttonApplyAll").PerformClick();
            Assert.True(Pump(() => CoSiDevice.Flash[0x11] == 0x02 && Module.Tasks.Length == 0));

            // The connection button toggles, so this click disconnects.
            Field<ToolStripButton>("toolStripButtonStartConnection").PerformClick();
            Assert.True(Pump(() => Module == null));
            Connect();
            Assert.Equal("High", SettingValue("Siren volume").Text);
        }

        [Fact]
        public void CancelTaskStopsARunningSettingsWrite()
        {
            ESMDevice device = Connect();
            // Cloned so the stored settings change only through SetData. Changing byte 0x11 and
            // the last byte 4095 lets the check see how far the write got.
            byte[] data = (byte[])((byte[])device.GetData(Device.DataType.Data_Settings)).Clone();
            data[0x11] = 0x00;
            data[4095] = (byte)~CoSiDevice.Flash[4095];
            device.SetData(Device.DataType.Data_Settings, Device.DataLocation.Local, data);
            // Setting local data queues the write as the last task.
            DeviceTask write = device.Tasks.Last();

            Field<Button>("buttonApplyAll").PerformClick();
            Assert.True(Pump(() => Field<StatusStrip>("statusStripTask").Visible));
            Field<ToolStripMenuItem>("toolStripMenuItemCancelTask").PerformClick();

            Assert.True(Pump(() => write.State == DeviceTask.TaskState.Failed && Field<ToolStripStatusLabel>("toolStripStatusLabelTask").Text == "Settings: Cancelled"));
            // The cancel falls after byte 0x11 was written but before byte 4095.
            Assert.Equal(0x00, CoSiDevice.Flash[0x11]);
            Assert.NotEqual(data[4095], CoSiDevice.Flash[4095]);
        }

        [Fact]
        public void PlugNoticesAndTheModulesPlugTakeItOutOfTheWindowAndBringItBack()
        {
            Connect();
            MethodInfo wndProc = typeof(FormMain).GetMethod("WndProc", Private);

            // The cable alone: only the window's WM_DEVICECHANGE makes the provider look again.
            CoSiDevice.Plugged = false;
            // 537 is WM_DEVICECHANGE, and 0x8004 is device-removal-complete.
            wndProc.Invoke(form, new object[] { Message.Create(form.Handle, 537, (IntPtr)0x8004, IntPtr.Zero) });
            Assert.True(Pump(() => Module == null && ModuleTabs.Length == 0));
            CoSiDevice.Plugged = true;
            // 0x8000 is device arrival.
            wndProc.Invoke(form, new object[] { Message.Create(form.Handle, 537, (IntPtr)0x8000, IntPtr.Zero) });
            Assert.True(Pump(() => Module != null && ModuleTabs.Length == 1));

            // Plugged out and in as the link reports it.
            File.WriteAllText(CoSiDevice.UnpluggedFile, "");
            Assert.True(Pump(() => Module == null && ModuleTabs.Length == 0));
            File.Delete(CoSiDevice.UnpluggedFile);
            Assert.True(Pump(() => Module != null && ModuleTabs.Length == 1));
        }

        [Fact]
        public void TheProviderReadsTheWholeFlashInPartsAndWritesItUpToTheLastByte()
        {
            var provider = new USBDeviceProvider_ESM();
            var arrived = new ManualResetEventSlim();
            ESMDevice device = null;
            provider.OnDeviceArrival += d => { device = (ESMDevice)d; arrived.Set(); };
            provider.OpenProvider();
            try
            {
                Assert.True(arrived.Wait(5000));
                byte[] data = (byte[])device.GetData(Device.DataType.Data_Settings);
                Assert.Equal(CoSiDevice.Flash, data);

                data = (byte[])data.Clone();
                // A middle byte and the last byte both change, so a write that stops short of byte
                // 4095 fails the comparison.
                data[0x100] ^= 0xFF;
                data[4095] ^= 0xFF;
                device.SetData(Device.DataType.Data_Settings, Device.DataLocation.Local, data);
                device.WriteSettings(false, true);
                Assert.True(Pump(() => device.Tasks.Length == 0));
                Assert.Equal(data, CoSiDevice.Flash);

                // A read over a link that takes no command fails and leaves the settings as they are.
                CoSiDevice.Plugged = false;
                DeviceTask read = device.AddTask(Device.DataType.Data_Settings, DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "Settings", null,
                    null, Device.DataLocation.Device, null, 10000, false);
                // A failed read leaves the queue, and the stored settings keep the last written
                // data.
                Assert.True(Pump(() => device.Tasks.Length == 0));
                Assert.Equal(DeviceTask.TaskState.Failed, read.State);
                Assert.Equal(data, device.GetData(Device.DataType.Data_Settings));
            }
            finally
            {
                // In finally, so the provider is closed even when an assertion fails.
                provider.CloseProvider();
            }
        }
    }
}
