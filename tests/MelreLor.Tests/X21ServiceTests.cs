using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HidLibrary;
using Ionic.Zip;
using MelreLor.Panels;
using Xunit;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// The X21 service panels, opened from the main window's Service link on simulated units: the
    /// state lists, the module commands, the CAN dialogs and the module control's outputs.
    /// </summary>
    public class X21ServiceTests : MainWindowTest
    {
        private FormMain form;
        private DeviceService service;
        private SimulatedX21Unit unit;

        public override void Dispose()
        {
            service?.Close();
            form?.Close();
            form?.Dispose();
            unit?.Detach();
            base.Dispose();
        }

        /// <summary>Connects the unit of the model, selects it and opens its service: the first tab's panel, loaded.</summary>
        private X21ServiceControl_State Open(string model)
        {
            unit = SimulatedX21Unit.Attach(model);
            form = new FormMain();
            form.Show();
            Field<ToolStripButton>(form, "toolStripButtonStartConnection").PerformClick();
            // The unit arrives asynchronously after Connect.
            Assert.True(Pump(() => form.settings.Devices.Keys.OfType<X21Device>().Any()));
            TabControl tabs = Field<TabControl>(form, "tabControlExtraDevices");
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag is X21Device);
            // Calls the link handler directly, as a click would.
            typeof(FormMain).GetMethod("linkLabelService_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
            service = Field<DeviceService>(form, "formService");
            // The state panel loads its lists asynchronously, so the first item is awaited.
            X21ServiceControl_State panel = All(service).OfType<X21ServiceControl_State>().First();
            Assert.True(Pump(() => Field<ListView>(panel, "listViewState").Items.Count > 0));
            return panel;
        }

        private static string Value(X21ServiceControl_State panel, string list, string key)
        {
            // Item keys are the state name plus a source letter: "i" for Type_I, "e" for Type_E,
            // as in "Missingi" and "Radioe".
            return Field<ListView>(panel, list).Items[key].SubItems[1].Text;
        }

        /// <summary>Clicks click, then runs use on the modal window with a button of that text that opens.</summary>
        private static void WithDialog(Action click, string button, Action<Form> use)
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // The newest visible modal window holding a button with that text. Earlier dialogs
                // still open are passed over.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && All(x).OfType<Button>().Any(b => b.Text == button));
                if (dialog == null)
                    return;
                // Unhooked before use runs, so a dialog that use opens does not trigger this
                // handler again.
                Application.Idle -= idle;
                use(dialog);
            };
            Application.Idle += idle;
            // Hooked before the click, because the click blocks in the modal loop and Idle fires
            // inside it.
            click();
        }

        /// <summary>The unit's log, as "Export log" writes it to log.zip.</summary>
        private string Log(X21ServiceControl_State panel)
        {
            // Deleted first, so a zip from an earlier export is never read.
            File.Delete(Path.Combine(dir, "log.zip"));
            Field<Button>(panel, "splitButtonExportLog").PerformClick();
            using (ZipFile zip = ZipFile.Read(Path.Combine(dir, "log.zip")))
            using (StreamReader reader = new StreamReader(zip["log.txt"].OpenReader()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ServiceOpensATabPerRegisteredServiceAndTheStateListFollowsTheUnitWhileVisible()
        {
            X21ServiceControl_State panel = Open("X21TM");

            Assert.Equal(new[] { "Control", "X21State", "Anomalies", "X21Params" }, All(service).OfType<TabPage>().Where(x => x.Parent is TabControl && x.Parent.Parent == service).Select(x => x.Text));
            Assert.Equal("3.2", Value(panel, "listViewState", "SoftwareVersioni"));
            Assert.Equal("12.6 V", Value(panel, "listViewState", "PowerSupplyVoltagei"));
            // Changes reach the list only while the panel is visible.
            unit.Voltage = 13.1;
            Assert.True(Pump(() => Value(panel, "listViewState", "PowerSupplyVoltagei") == "13.1 V"));
        }

        [Fact]
        public void LoadStatesFillsBothListsAndShowsAValueTheUnitLacksAsAStarInRed()
        {
            X21ServiceControl_State panel = Open("X21TM");
            X21ServiceControl_State.StateInfo states = new X21ServiceControl_State.StateInfo(0)
            {
                new X21ServiceControl_State.RadioState { Control = true, Source = Source.Type_I, Name = "Missing" },
                new X21ServiceControl_State.RadioState { Control = true, Source = Source.Type_E, Name = "Radio" },
            };
            // Shown below as "0x0005" in the full state list.
            unit.Outputs = 5;

            panel.LoadStates(states, true);
            panel.LoadStates(states, false);

            Assert.Equal("-", Value(panel, "listViewState", "GSMModemTesti"));
            // A state the unit does not report shows as "*" in red.
            Assert.Equal("*", Value(panel, "listViewState", "Missingi"));
            Assert.Equal(System.Drawing.Color.Red, Field<ListView>(panel, "listViewState").Items["Missingi"].ForeColor);
            // The Type_E radio state does not go into the state list.
            Assert.False(Field<ListView>(panel, "listViewState").Items.ContainsKey("Radioe"));
            Assert.Equal("0x0005", Value(panel, "listViewFullState", "Outputsi"));
            Assert.False(Field<ListView>(panel, "listViewFullState").Items.ContainsKey("Clocki"));
        }

        [Fact]
        public void ModuleCommandsReachTheUnitAndTheLogIsExportedSavedAndCleared()
        {
            X21ServiceControl_State panel = Open("X21TM");
            X21Device device = (X21Device)service.Device;

            Field<Button>(panel, "splitButtonTestCall").PerformClick();
            Field<ToolStripMenuItem>(panel, "gpsResetToolStripMenuItem").PerformClick();
            Field<ToolStripMenuItem>(panel, "gsmModemTestToolStripMenuItem").PerformClick();
            Assert.StartsWith("OK, IMSI " + unit.Imsi, Value(panel, "listViewState", "GSMModemTesti"));
            Field<Button>(panel, "splitButtonReboot").PerformClick();
            Assert.True(Pump(() => unit.Restarts == 1 && device.Status == "NoData"));
            Assert.Equal(1, unit.TestCalls);
            Assert.Equal(1, unit.GpsResets);

            // Each log line starts with a 9-character prefix, which is cut before comparing.
            Assert.Equal(new[] { "TestCall Type_E ", "GpsReset", "GsmModemTest", "restart" }, Log(panel).Split('\n').Where(x => x != "").Select(x => x.Substring(9)));
            Field<ToolStripMenuItem>(panel, "clearLogToolStripMenuItem").PerformClick();
            Assert.Equal("", Log(panel));

            // The CAN log writes report bytes as text, so 0x41 appears as "A".
            device.LogListener.HookHIDReport(TransferDirection.UsbToPc, new byte[] { 0x41 }, TransferResult.Success);
            SaveFileDialog dialog = Field<SaveFileDialog>(panel, "saveFileDialogLog");
            dialog.InitialDirectory = dir;
            dialog.FileName = "can.log";
            // The Save dialog first, then the OK message box that the save brings up.
            WithDialog(() => Field<Button>(panel, "splitButtonCANLog").PerformClick(), "Save",
                files => WithDialog(() => All(files).OfType<Button>().Single(x => x.Text == "Save").PerformClick(), "OK", message => message.Close()));
            Assert.Equal("UsbToPc Success: A", File.ReadAllText(Path.Combine(dir, "can.log")).Trim());

            unit.Settings = "Main.APN=m2m\n";
            Field<Button>(panel, "buttonSetDefaultSettings").PerformClick();
            Field<Button>(form, "buttonApplyAll").PerformClick();
            // Defaults set the APN back to "internet", and the task list empties once the write is
            // done.
            Assert.True(Pump(() => unit.Settings.Contains("Main.APN=internet") && device.Tasks.Length == 0));
        }

        [Fact]
        public void CanSpeedSearchAndCanTestRunOnTheUnitShowTheirResultAndKeepItInTheCanLog()
        {
            X21ServiceControl_State panel = Open("X21TM");
            unit.CarCanSpeed = 250;
            string[] results = new string[2];
            string[] items = { "canSpeedSearchToolStripMenuItem", "canTestToolStripMenuItem" };

            // Each dialog runs modally inside its click, so the captured i still holds this
            // iteration's value.
            for (int i = 0; i < 2; i++)
                WithDialog(() => Field<ToolStripMenuItem>(panel, items[i]).PerformClick(), "Запуск", dialog =>
                {
                    All(dialog).OfType<Button>().Single().PerformClick();
                    results[i] = All(dialog).OfType<Label>().Single().Text;
                    dialog.Close();
                });

            // The search finds the car's 250 kbit/s, while the test at the configured 500 kbit/s
            // gets no answer.
            Assert.Equal(new[] { "250 kbit/s", "No answer at 500 kbit/s" }, results);
            MemoryStream log = new MemoryStream();
            ((X21Device)service.Device).LogListener.Write(log);
            Assert.Contains("CanTest: No answer at 500 kbit/s", System.Text.Encoding.UTF8.GetString(log.ToArray()));
        }

        [Fact]
        public void AnOutputSwitchedInTheModuleControlReachesTheUnitOnceControlIsAllowed()
        {
            X21ServiceControl_State panel = Open("X21NG");
            X21NG_ServiceControl_ModuleControl control = All(panel).OfType<X21NG_ServiceControl_ModuleControl>().Single();
            CheckBox siren = Field<CheckBox>(control, "checkBoxControlOutSIREN");
            // The outputs stay disabled until control is allowed.
            Assert.False(siren.Enabled);

            Field<TabControl>(panel, "tabControlModuleControl").SelectedIndex = 1;
            Field<CheckBox>(control, "checkBoxControlAllow").Checked = true;
            siren.Checked = true;
            // The siren is bit 8 (0x0100), and it reaches the unit on checking, before Execute.
            Assert.Equal(1u << 8, unit.Outputs);
            Field<Button>(control, "buttonControlModule_Execute").PerformClick();
            // Execute sends exactly one command.
            Assert.Equal(1, unit.Command);
            Assert.Equal("0x0100", Value(panel, "listViewFullState", "Outputsi"));
        }
    }
}
