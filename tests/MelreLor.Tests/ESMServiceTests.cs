using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PortAPILib;
using Xunit;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// The ESM module's service panel, opened by the main window's Service link, on the simulated
    /// module: its state, its outputs and commands; and the status request as the module reads it.
    /// </summary>
    public class ESMServiceTests : MainWindowTest
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly FormMain form = new FormMain();
        private ESMServiceControl_State panel;

        public ESMServiceTests()
        {
            // The simulated module's fields are static, so each test sets the state the rows below
            // expect. Flash[0x20] is the byte the reboot command must clear.
            CoSiDevice.Flash[0x20] = 0x03;
            CoSiDevice.TachoLearnState = 0;
            CoSiDevice.AlarmSource = 0x8010;
            CoSiDevice.LastStopRunningCondition = 0x0040;
            form.Show();
        }

        public override void Dispose()
        {
            // formService is null when the test never opened the Service window.
            Field<Form>(form, "formService")?.Close();
            form.Close();
            form.Dispose();
            base.Dispose();
        }

        /// <summary>Connects, selects the module and clicks Service.</summary>
        private ESMServiceControl_State OpenService()
        {
            Field<ToolStripButton>(form, "toolStripButtonStartConnection").PerformClick();
            Assert.True(Pump(() => form.settings.Devices.Keys.OfType<ESMDevice>().Any()));
            TabControl tabs = Field<TabControl>(form, "tabControlExtraDevices");
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag is ESMDevice);
            // The Service link's click handler is called directly, with no sender and no event
            // args.
            typeof(FormMain).GetMethod("linkLabelService_LinkClicked", Private).Invoke(form, new object[] { null, null });
            return All(Field<Form>(form, "formService")).OfType<ESMServiceControl_State>().Single();
        }

        private string Row(string name)
        {
            // Gives the second column of the named row, or null while that row is not there.
            return Field<ListView>(panel, "listViewState").Items.Cast<ListViewItem>().SingleOrDefault(x => x.Text == name)?.SubItems[1].Text;
        }

        [Fact]
        public void ServiceShowsTheModulesStateAndKeepsItUpToDate()
        {
            panel = OpenService();

            Assert.True(Pump(() => Row("Источник тревоги") == "STOP1 RTC"));
            Assert.Equal("Нет", Row("Обучение оборотов"));
            Assert.Equal("Выполнено", Row("Замки"));
            Assert.Equal("0040", Row("Последняя остановка"));
            Assert.Equal("No (0)", Row("ACC"));

            CoSiDevice.AlarmSource = 0x0080;
            Assert.True(Pump(() => Row("Источник тревоги") == "ADC"));

            // The status taken away and read again: each state keeps its one row.
            ListView list = Field<ListView>(panel, "listViewState");
            int rows = list.Items.Count;
            // The status is removed and read again; every state must reuse its row instead of
            // adding one.
            form.settings.Devices.Keys.OfType<ESMDevice>().Single().RemoveData(Device.DataType.Data_Status);
            CoSiDevice.AlarmSource = 0x0010;
            Assert.True(Pump(() => list.Items.Cast<ListViewItem>().Any(x => x.SubItems[1].Text == "RTC")));
            Assert.Equal(rows, list.Items.Count);
        }

        [Fact]
        public void AllowedControlSwitchesOutputsAndTheCommandsAndFramesReachTheModule()
        {
            panel = OpenService();
            CheckBox acc = Field<CheckBox>(panel, "checkBoxControlOutACC");
            Assert.True(Pump(() => Row("ACC") == "No (0)"));

            // Control not allowed: the tick is not sent, and the next status unticks it.
            acc.Checked = true;
            Assert.True(Pump(() => !acc.Checked));
            Assert.Equal(0, CoSiDevice.Outputs);

            // With control allowed, ticking ACC sets the 0x0100 output on the module and the next
            // status shows it.
            Field<CheckBox>(panel, "checkBoxControlAllow").Checked = true;
            acc.Checked = true;
            Assert.True(Pump(() => Row("ACC") == "Yes (1)"));
            Assert.Equal(0x0100, CoSiDevice.Outputs);

            Field<Button>(panel, "buttonControlLearnRPM").PerformClick();
            Assert.True(Pump(() => Row("Обучение оборотов") == "Выполнено"));
            Field<Button>(panel, "buttonControlModuleClear").PerformClick();
            Assert.True(Pump(() => Row("Обучение оборотов") == "Нет" && Row("Источник тревоги") == ""));

            int boots = CoSiDevice.Boots;
            Field<ComboBox>(panel, "comboBoxControlModule_Execute").SelectedIndex = 2;
            Field<Button>(panel, "buttonControlModule_Execute").PerformClick();
            Assert.True(Pump(() => CoSiDevice.Boots == boots + 1));

            Field<Button>(panel, "splitButtonControlModule_Stop").PerformClick();
            Assert.True(Pump(() => Row("Последняя остановка") == "Команда Стоп"));

            // Reboot module: in1_function off in the module's flash, then the stop frame with no impulse.
            Field<ToolStripMenuItem>(panel, "rebootModuleToolStripMenuItem").PerformClick();
            Assert.True(Pump(() => CoSiDevice.Boots == boots + 2));
            Assert.Equal(0, CoSiDevice.Flash[0x20]);
        }

        [Fact]
        public void TheModuleTakesAStatusRequestOnlyWithItsCheckByte()
        {
            panel = new ESMServiceControl_State(new ESMDevice());
            // CreateStatusRequest is private, so it is called through reflection.
            byte[] request = (byte[])typeof(ESMServiceControl_State).GetMethod("CreateStatusRequest", Private).Invoke(panel, new object[] { (ushort)0x0300, (ushort)129 });
            CoSiDevice link = new CoSiDevice();
            byte[] status = new byte[64];

            Assert.Equal(64, request.Length);
            Assert.Equal(0, link.SendData(0x08, request));
            Assert.Equal(12, link.ReceiveData(0xE05A, status));
            Assert.Equal(0x0300, CoSiDevice.Outputs);
            Assert.Equal(0x80, CoSiDevice.TachoLearnState);
            Assert.Equal(new byte[] { 0x00, 0x03 }, status.Skip(10).Take(2));

            // One flipped bit in the request must make the module ignore it, so nothing comes
            // back.
            request[13] ^= 0x01;
            link.SendData(0x08, request);
            Assert.Equal(0, link.ReceiveData(0xE05A, status));
            panel.Dispose();
        }
    }
}
