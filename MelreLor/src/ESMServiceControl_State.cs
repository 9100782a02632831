/*
 * Shows a module's status in two lists and drives its outputs and commands from a WinForms panel.
 * Load subscribes to the device's data event and starts the one-second timer. Each tick then takes
 * the pending command index and output word under cmdLocker, clears the index, and queues a
 * Data_Status Get task whose frame from CreateStatusRequest carries both. The status that comes
 * back through OnUpdateData is moved to the UI thread, turned into rows by the converter methods,
 * and copied onto the output check boxes while control is not allowed. Buttons set the one-shot
 * index and ticked outputs set the value word, while the Stop button and its reboot menu item send
 * a Stop frame at once through device.Exec instead of waiting for a tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace MelreLor
{
    public class ESMServiceControl_State : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The module whose status is shown; every request, command and settings write goes through
        /// it.
        /// </summary>
        ESMDevice device;
        ListView listViewState;
        StateInfo states;
        CarDataGraphControl carDataGraphControl;
        Stopwatch stopwatchCarData;

        ListView listViewFullState;
        StateInfo fullStates;

        DeviceTask requestStatusTask;

        /// <summary>
        /// Alarm input tables read by AlarmSourceConverter: entry i of the names, input names and
        /// offsets lists describes one input, and its offset picks a byte of alarmFlagsValues.
        /// </summary>
        string[] alarmFlagsNames;
        List<string> alarmInputsNames;
        List<int> alarmFlagsOffsets;
        byte[] alarmFlagsValues;

        bool loadCompleted = false;
        /// <summary>
        /// Output bits (CmdValue) that every status request carries; it persists between requests.
        /// </summary>
        ushort cmdValue = 0;
        /// <summary>
        /// One-shot module command (CmdIndex); GetControlData puts it back to IDLE once a request
        /// has taken it.
        /// </summary>
        ushort cmdIndex = 0;
        /// <summary>
        /// Guards cmdValue and cmdIndex so a request always reads a pair set together.
        /// </summary>
        object cmdLocker = new object();
        /// <summary>
        /// ORed with bits 4 to 9 of the stored stop condition before the enum lookup in
        /// LastStopRunningConditionConverter.
        /// </summary>
        ushort lastStopRunningConditionEx;
        bool productionMode = false;

        bool o1Checked = false;
        bool o3Checked = false;
        /// <summary>The output check boxes and their bits in the value word.</summary>
        Dictionary<CheckBox, CmdValue> outputs;

        /// <summary>
        /// Values for the index word of a status request; IDLE asks for no command.
        /// </summary>
        private enum CmdIndex
        {
            IDLE = 0,
            CLEAR = 128,

            LEARN = 129,
            REBOOT = 130,
        }

        /// <summary>
        /// Each output is one bit of a 16-bit word, the same layout the status reports at offset
        /// 10; for example ACC and SIREN together give 256 | 8192 = 8448.
        /// </summary>
        private enum CmdValue
        {
            IDLE = 0,

            O_1 = 1,
            O_2 = 2,
            O_3 = 4,
            ACC = 256,
            IGN = 512,
            STARTER = 1024,
            RELAY = 2048,
            DOP = 4096,
            SIREN = 8192,
            START_LED = 16384,
            WDT = 32768
        }
        /// <summary>
        /// First byte of the 7-byte command frame and third byte of the status request.
        /// </summary>
        private enum ESMCommands
        {
            Stop = 5
        }
        /// <summary>
        /// The lists show the module's status (Data_Status), words low byte first: tacho learn
        /// state at 0, lock state at 2, immobiliser state at 4, alarm sources at 6, last stop
        /// condition at 8 and the outputs (CmdValue bits) at 10. The full state shows its bytes.
        /// </summary>
        public ESMServiceControl_State(ESMDevice device)
        {
            // InitializeComponent must run first: it creates the tab pages and the outputs
            // dictionary that the lines below use.
            InitializeComponent();
            this.device = device;

            listViewState = CreateStateList(tabPageState);
            listViewFullState = CreateStateList(tabPageFullState);
            states = new StateInfo(listViewState) { DataType = Device.DataType.Data_Status, Group = "Модуль" };
            // The converters get a null tag; each reads a little-endian word from the first two
            // bytes it is handed.
            states.AddStateData("Обучение оборотов", new Processor(data => TachoLearnStateConverter(data, null), 0));
            states.AddStateData("Замки", new Processor(data => LockStateConverter(data, null), 2));
            states.AddStateData("Иммобилайзер", new Processor(data => ImmoStateConverter(data, null), 4));
            states.AddStateData("Источник тревоги", new Processor(data => AlarmSourceConverter(data, null), 6));
            states.AddStateData("Последняя остановка", new Processor(data => LastStopRunningConditionConverter(data, null), 8));
            // The output rows are added after Group changes, so they are listed under the second
            // group.
            states.Group = "Выходы";
            foreach (KeyValuePair<CheckBox, CmdValue> output in outputs)
                states.AddYesNoState(output.Key.Text, 10, (int)Math.Log((int)output.Value, 2));
            fullStates = new StateInfo(listViewFullState) { DataType = Device.DataType.Data_Status, Group = "Модуль" };
            fullStates.AddStateData("Состояние", new RawDataProcessor(true));

            // Empty tables make the input loop in AlarmSourceConverter add nothing, so only the
            // fixed alarm names can appear.
            alarmFlagsNames = new string[0];
            alarmInputsNames = new List<string>();
            alarmFlagsOffsets = new List<int>();
            alarmFlagsValues = new byte[0];
        }
        /// <summary>
        /// Both tabs get the same two-column list; the lists are filled only through the StateInfo
        /// objects.
        /// </summary>
        private ListView CreateStateList(TabPage page)
        {
            ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            listView.Columns.Add("Параметр", 200);
            listView.Columns.Add("Значение", 300);
            listView.DrawSubItem += new DrawListViewSubItemEventHandler(ListViewState_DrawSubItem);
            page.Controls.Add(listView);
            return listView;
        }
        private void ListViewState_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // The cell is widened by one pixel above and one below and painted white before its
            // text is drawn in the sub-item's own colour and font.
            Rectangle rect = new Rectangle(e.SubItem.Bounds.X, e.SubItem.Bounds.Y - 1, e.SubItem.Bounds.Width, e.SubItem.Bounds.Height + 2);
            e.Graphics.FillRectangle(Brushes.White, rect);
            e.Graphics.DrawString(e.SubItem.Text, e.SubItem.Font, new SolidBrush(e.SubItem.ForeColor), rect);
        }
        private void ESMServiceControl_State_Load(object sender, EventArgs e)
        {
            // The handler is attached before the timer starts, so the first status reaches the
            // lists.
            device.OnUpdateData += Device_OnUpdateData;
            timerCheckVisible.Enabled = true;
        }
        /// <summary>
        /// Raised on the provider's thread: a status of the module, the answer to a status request
        /// or a command, goes to the lists and the output check boxes on the UI thread.
        /// </summary>
        private void Device_OnUpdateData(Device device, Device.DataType dataType, Device.DataLocation dataLocation, object value, bool remove)
        {
            // BeginInvoke needs a window handle; before the handle exists, or for data other than
            // the status, the update is dropped.
            if (dataType != Device.DataType.Data_Status || !IsHandleCreated)
                return;
            // BeginInvoke queues the update and returns, so the calling thread does not wait for
            // the UI.
            BeginInvoke(new Action(() =>
            {
                states.ProcessState(dataType, value, remove);
                fullStates.ProcessState(dataType, value, remove);
                // A value that is not a byte array becomes null, and SetOutputsState then leaves
                // the boxes alone.
                SetOutputsState(value as byte[]);
            }));
        }
        private void buttonControlLearnRPM_Click(object sender, EventArgs e)
        {
            // The command goes out with the next status request and is cleared after that request
            // is built; a second click before then only sets the same value again.
            lock (cmdLocker)
                cmdIndex = (ushort)CmdIndex.LEARN;
        }
        private void buttonControlModuleClear_Click(object sender, EventArgs e)
        {
            lock (cmdLocker)
                cmdIndex = (ushort)CmdIndex.CLEAR;
        }
        private void buttonControlModule_Execute_Click(object sender, EventArgs e)
        {
            // The combo box holds only CmdIndex values and starts on the first one, so the cast
            // always sees a CmdIndex.
            lock (cmdLocker)
                cmdIndex = (ushort)(CmdIndex)comboBoxControlModule_Execute.SelectedItem;
        }
        private void splitButtonControlModule_Stop_Click(object sender, EventArgs e)
        {
            // An impulse of 500 is 0x01F4, giving frame bytes 0xF4 and 0x01 at positions 1 and 2.
            ushort impulse = 500;
            byte[] frame = new byte[7];
            frame[0] = (byte)ESMCommands.Stop;
            frame[1] = (byte)Device.GetLowByte(impulse);
            frame[2] = (byte)Device.GetHighByte(impulse);
            CurrentValuesG1 currentValuesG1 = device.GeneralParameters.CurrentValuesG1;
            frame[3] = (byte)Device.GetLowByte(currentValuesG1.StopRunningCondition);
            frame[4] = (byte)Device.GetHighByte(currentValuesG1.StopRunningCondition);
            StopRunningConditionEx stopRunningConditionEx = device.GeneralParameters.StopRunningConditionEx;
            // A null extended condition is sent as 0, so bytes 5 and 6 are then both zero.
            frame[5] = (byte)Device.GetLowByte(stopRunningConditionEx.Value??0);
            frame[6] = (byte)Device.GetHighByte(stopRunningConditionEx.Value ?? 0);
            // Sent at once, not through the timer, so it does not wait for a pending status
            // request.
            device.Exec(frame);
        }
        private void rebootModuleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeviceSettings deviceSettings = device.StoredDeviceSettings;
            object value = 0;
            // The stored setting in1_function is set to 0 and written to the module before the
            // Stop frame below is sent.
            deviceSettings.SetParameterValue(ProtocolHelper.GetParameter("in1_function"), ref value);
            device.WriteSettings(false, true);
            // Same frame layout as the Stop button, but with an impulse of 0.
            ushort impulse = 0;
            byte[] frame = new byte[7];
            frame[0] = (byte)ESMCommands.Stop;
            frame[1] = (byte)Device.GetLowByte(impulse);
            frame[2] = (byte)Device.GetHighByte(impulse);
            CurrentValuesG1 currentValuesG1 = device.GeneralParameters.CurrentValuesG1;
            frame[3] = (byte)Device.GetLowByte(currentValuesG1.StopRunningCondition);
            frame[4] = (byte)Device.GetHighByte(currentValuesG1.StopRunningCondition);
            StopRunningConditionEx stopRunningConditionEx = device.GeneralParameters.StopRunningConditionEx;
            frame[5] = (byte)Device.GetLowByte(stopRunningConditionEx.Value ?? 0);
            frame[6] = (byte)Device.GetHighByte(stopRunningConditionEx.Value ?? 0);
            device.Exec(frame);
        }
        /// <summary>
        /// While the panel is visible, a status request with the pending command goes out each
        /// second, once the one before it is answered.
        /// </summary>
        private void timerCheckVisible_Tick(object sender, EventArgs e)
        {
            // The && binds tighter than ||, so a tick is skipped when the panel is hidden, or when
            // a request exists that has not yet reached Completed.
            if (!Visible || requestStatusTask != null && requestStatusTask.State < DeviceTask.TaskState.Completed)
                return;
            ushort value, index;
            // Passing true clears the command index now, so a command is carried by exactly one
            // request even if that request then fails.
            GetControlData(true, out value, out index);
            requestStatusTask = device.AddTask(Device.DataType.Data_Status, DeviceTask.Type.Get, DeviceTask.Trigger.Immidiatelly, 0, "Status", null,
                CreateStatusRequest(value, index), Device.DataLocation.Device, null, 10000, false);
        }
        private void Provider_OnRepeatTask(DeviceTask task)
        {
        }
        /// <summary>
        /// resetControlTrigger makes the module command (cmdIndex) go out once. Both outputs are
        /// copied under the lock so they come from the same command.
        /// </summary>
        private void GetControlData(bool resetControlTrigger, out ushort cmdValue, out ushort cmdIndex)
        {
            lock (cmdLocker)
            {
                cmdValue = this.cmdValue;
                cmdIndex = this.cmdIndex;
                // Only the index is cleared; the value word stays so later requests keep asking
                // for the same outputs.
                if (resetControlTrigger)
                    this.cmdIndex = (ushort)CmdIndex.IDLE;
            }
        }
        /// <summary>
        /// The check boxes show the module's outputs while control is not allowed; while it is,
        /// they hold what the value word asks for.
        /// </summary>
        private void SetOutputsState(byte[] data)
        {
            // The output word sits at bytes 10 and 11, so shorter data cannot be shown; while
            // control is allowed the boxes keep the user's choice.
            if (data == null || data.Length < 12 || checkBoxControlAllow.Checked)
                return;
            foreach (KeyValuePair<CheckBox, CmdValue> output in outputs)
                output.Key.Checked = ((data[10] + data[11] * 256) & (int)output.Value) != 0;
        }
        /// <summary>
        /// Only while control is allowed do the ticked outputs become the value word.
        /// </summary>
        private void checkBoxControlOut_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxControlAllow.Checked)
                return;
            // The word is rebuilt from every box, not just the one that changed, so it always
            // matches the whole set of ticks.
            ushort value = 0;
            foreach (KeyValuePair<CheckBox, CmdValue> output in outputs)
                if (output.Key.Checked)
                    value |= (ushort)output.Value;
            lock (cmdLocker)
                cmdValue = value;
        }
        private byte[] CreateStatusRequest(ushort cmdValue, ushort cmdIndex)
        {
            // Layout: header 0x0A, chunk size, Stop command, impulse, stop condition, extended
            // condition, command index and value word, with each word low byte first, which makes
            // 13 bytes before the check byte.
            List<byte> data = new List<byte>();
            data.Add(0x0A);
            byte checkByte = 0;
            ushort chunkSize = Device.GetMinDataChunkSize(device.Type);
            // Only the low byte of the chunk size fits in the frame.
            data.Add((byte)chunkSize);
            data.Add((byte)ESMCommands.Stop);
            ushort impulse = 500;
            data.Add((byte)Device.GetLowByte(impulse));
            data.Add((byte)Device.GetHighByte(impulse));
            CurrentValuesG1 currentValuesG1 = device.GeneralParameters.CurrentValuesG1;
            data.Add((byte)Device.GetLowByte(currentValuesG1.StopRunningCondition));
            data.Add((byte)Device.GetHighByte(currentValuesG1.StopRunningCondition));
            StopRunningConditionEx stopRunningConditionEx = device.GeneralParameters.StopRunningConditionEx;
            data.Add((byte)Device.GetLowByte(stopRunningConditionEx.Value ?? 0));
            data.Add((byte)Device.GetHighByte(stopRunningConditionEx.Value ?? 0));
            data.Add((byte)Device.GetLowByte(cmdIndex));
            data.Add((byte)Device.GetHighByte(cmdIndex));
            data.Add((byte)Device.GetLowByte(cmdValue));
            data.Add((byte)Device.GetHighByte(cmdValue));
            for (int i = 0; i < data.Count; i++)
            {
                // The check byte is the XOR of all 13 bytes, header and size byte included.
                checkByte ^= data[i];
            }
            // The frame is padded to chunkSize with copies of the check byte; with a chunk size of
            // 16, three copies follow the 13 bytes. A chunk size of 13 or less gives one check
            // byte and 14 bytes in all.
            if (data.Count < chunkSize)
            {
                for (int i = data.Count; i < chunkSize; i++)
                {
                    data.Add(checkByte);
                }
            }
            else
            {
                data.Add(checkByte);
            }
            return data.ToArray();
        }
        private byte[] CreateCancelStatusRequest()
        {
            List<byte> data = new List<byte>();
            data.Add(0x0A);
            return data.ToArray();
        }
        private string TachoLearnStateConverter(byte[] data, object tag)
        {
            EnumItem[] controlByUshortStateNames = ModuleController.GetControlByUshortStateNames(device.Type);
            // Bit 7 clear gives name 0; bits 7 and 6 set give name 3, as 0x00C0 does; bit 7 alone
            // gives name 2. The names list must have at least four entries.
            int value = data[0] + data[1] * 256;
            string result = null;
            if (Device.GetBitValue(value, 7))
            {
                if (Device.GetBitValue(value, 6))
                {
                    result = controlByUshortStateNames[3].DisplayedString;
                }
                else
                {
                    result = controlByUshortStateNames[2].DisplayedString;
                }
            }
            else
            {
                result = controlByUshortStateNames[0].DisplayedString;
            }
            return result;
        }
        private string LockStateConverter(byte[] data, object tag)
        {
            EnumItem[] controlByUshortStateNames = ModuleController.GetControlByUshortStateNames(device.Type);
            int value = data[0] + data[1] * 256;
            string result = null;
            // The bits are tested in the order 14, 15, 13, so 0xC000 with both 14 and 15 set shows
            // name 5. The names list must have at least six entries.
            if (Device.GetBitValue(value, 14))
            {
                result = controlByUshortStateNames[5].DisplayedString;
            }
            else if (Device.GetBitValue(value, 15))
            {
                result = controlByUshortStateNames[4].DisplayedString;
            }
            else if (Device.GetBitValue(value, 13))
            {
                result = controlByUshortStateNames[3].DisplayedString;
            }
            else
            {
                result = controlByUshortStateNames[0].DisplayedString;
            }
            return result;
        }
        private string AlarmSourceConverter(byte[] data, object tag)
        {
            int value = data[0] + data[1] * 256;


            StringBuilder stringBuilder = new StringBuilder();
            // Each name is followed by a space; 0x8300 gives STOP1, then STOP2 because bit 9 is
            // within 0x7E00, then T_ALM for bit 8.
            if (Device.GetBitValue(value, 15))
            {
                stringBuilder.Append("STOP1 ");
            }
            // Bits 9 to 14 all map to one STOP2, however many of them are set.
            if ((value & 0x7E00) != 0)
            {
                stringBuilder.Append("STOP2 ");
            }
            if (Device.GetBitValue(value, 8))
            {
                stringBuilder.Append("T_ALM ");
            }
            if (Device.GetBitValue(value, 7))
            {
                stringBuilder.Append("ADC ");
            }
            if (Device.GetBitValue(value, 6))
            {
                stringBuilder.Append("SLVL ");
            }
            if (Device.GetBitValue(value, 5))
            {
                stringBuilder.Append("FLVL ");
            }
            if (Device.GetBitValue(value, 4))
            {
                stringBuilder.Append("RTC ");
            }

            // Inputs are listed from last to first; a flag byte of 0xFF leaves the input out, and
            // bit 7 of the byte adds a star after its name.
            for (int i = alarmFlagsNames.Length - 1; i >= 0; i--)
            {
                int offset = alarmFlagsOffsets[i];
                byte bit = alarmFlagsValues[offset];
                if (bit != 0xFF)
                {
                    stringBuilder.Append(alarmInputsNames[i]);
                    if (Device.GetBitValue(bit, 7))
                    {
                        stringBuilder.Append("*");
                    }
                    stringBuilder.Append(" ");
                }
            }

            if (stringBuilder.Length > 0)
            {
                // Drops the trailing space; with no source set the result is an empty string.
                stringBuilder.Length--;
            }
            return stringBuilder.ToString();
        }
        private string ImmoStateConverter(byte[] data, object tag)
        {
            int value = data[0] + data[1] * 256;
            string result = null;
            // Bit 13 is tested before bit 15, so a word with both set shows name 3.
            if (Device.GetBitValue(value, 13))
            {
                result = ModuleController.GetControlByUshortStateNames(device.Type)[3].DisplayedString;
            }
            else if (Device.GetBitValue(value, 15))
            {
                result = ModuleController.GetControlByUshortStateNames(device.Type)[4].DisplayedString;
            }
            else
            {
                result = ModuleController.GetControlByUshortStateNames(device.Type)[0].DisplayedString;
            }
            return result;
        }
        private string LastStopRunningConditionConverter(byte[] data, object tag)
        {
            // Keeps bits 4 to 9: bytes 0x35 and 0x02 make 0x0235, which becomes 0x0230, that is
            // 560 in decimal.
            ushort conditionLow = (ushort)((data[0] + data[1] * 256) & 0x3F0);
            ushort condition = (ushort)(conditionLow | lastStopRunningConditionEx);

            EnumItem[] conditionItems = ProtocolHelper.GetParameter("LastStopRunningCondition").GetEnumItems();
            // Each enum item's Code holds decimal values separated by ';', and parts that fail to
            // parse are skipped.
            foreach (EnumItem conditionItem in conditionItems)
            {
                string[] codes = conditionItem.Code.Split(';');

                foreach (string code in codes)
                {
                    int val;
                    if (int.TryParse(code, out val))
                    {
                        // The first item, in enum order, that lists the value wins.
                        if (val == condition)
                        {
                            return conditionItem.DisplayedString;
                        }
                    }
                }
            }

            // With no match the condition is shown as four hex digits, for example 0230.
            return string.Format("{0:X4}", condition);
        }
        private void tabPageCarData_SizeChanged(object sender, EventArgs e)
        {
        }
        private void checkBoxControlAllow_CheckedChanged(object sender, EventArgs e)
        {
            // Only the warning label follows this box; cmdValue is rebuilt on the next change of
            // an output, not here.
            labelControlAllowWarning.Visible = checkBoxControlAllow.Checked;
        }
        private void checkBoxControlOut1_MouseClick(object sender, MouseEventArgs e)
        {
            // O1 and O3 react to MouseClick instead of CheckedChanged, so changes made by
            // SetOutputsState ask nothing and do not touch the value word.
            CheckBoxWarning(checkBoxControlOut1);
        }
        private void checkBoxControlOut3_MouseClick(object sender, MouseEventArgs e)
        {
            CheckBoxWarning(checkBoxControlOut3);
        }
        /// <summary>
        /// O1 and O3 are switched on only once the user agrees; their value bit changes after the
        /// question, so no status request carries it before.
        /// </summary>
        private void CheckBoxWarning(CheckBox checkBox)
        {
            if (checkBox.Checked && checkBoxControlAllow.Checked && MessageBox.Show(this, "Включить выход " + checkBox.Text + "?", "Внимание",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                checkBox.Checked = false;
            // Called directly because O1 and O3 have no CheckedChanged handler; unticking goes
            // straight through without a question.
            checkBoxControlOut_CheckedChanged(checkBox, EventArgs.Empty);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                device.OnUpdateData -= Device_OnUpdateData;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            timerCheckVisible = new System.Windows.Forms.Timer(components) { Interval = 1000 };
            timerCheckVisible.Tick += new EventHandler(timerCheckVisible_Tick);

            tabPageState = new TabPage("Состояние") { Name = "tabPageState", UseVisualStyleBackColor = true };
            tabPageFullState = new TabPage("Полное состояние") { Name = "tabPageFullState", UseVisualStyleBackColor = true };
            tabControlExtraDevices = new TradeWright.UI.Forms.TabControlExtra { Name = "tabControlExtraDevices", Dock = DockStyle.Fill };
            tabControlExtraDevices.TabPages.AddRange(new[] { tabPageState, tabPageFullState });

            groupBoxDeviceControl = new GroupBox { Name = "groupBoxDeviceControl", Text = "Управление модулем", Dock = DockStyle.Bottom, Height = 120 };
            checkBoxControlAllow = new CheckBox { Name = "checkBoxControlAllow", Text = "Разрешить управление", Location = new Point(10, 20), AutoSize = true };
            checkBoxControlAllow.CheckedChanged += new EventHandler(checkBoxControlAllow_CheckedChanged);
            labelControlAllowWarning = new Label { Name = "labelControlAllowWarning", Text = "Выходами модуля управляет программа", ForeColor = Color.Red,
                Location = new Point(200, 22), AutoSize = true, Visible = false };
            groupBoxDeviceControl.Controls.AddRange(new Control[] { checkBoxControlAllow, labelControlAllowWarning });

            outputs = new Dictionary<CheckBox, CmdValue>
            {
                { checkBoxControlOutACC = new CheckBox { Text = "ACC" }, CmdValue.ACC },
                { checkBoxControlOutIGN = new CheckBox { Text = "IGN" }, CmdValue.IGN },
                { checkBoxControlOutSTARTER = new CheckBox { Text = "STARTER" }, CmdValue.STARTER },
                { checkBoxControlOutRELAY = new CheckBox { Text = "RELAY" }, CmdValue.RELAY },
                { checkBoxControlOutDOP = new CheckBox { Text = "DOP" }, CmdValue.DOP },
                { checkBoxControlOutSIREN = new CheckBox { Text = "SIREN" }, CmdValue.SIREN },
                { checkBoxControlOut1 = new CheckBox { Text = "O1" }, CmdValue.O_1 },
                { checkBoxControlOut2 = new CheckBox { Text = "O2" }, CmdValue.O_2 },
                { checkBoxControlOut3 = new CheckBox { Text = "O3" }, CmdValue.O_3 },
                { checkBoxControlStartLed = new CheckBox { Text = "START LED" }, CmdValue.START_LED },
            };
            int x = 10;
            foreach (CheckBox checkBox in outputs.Keys)
            {
                checkBox.Location = new Point(x, 48);
                checkBox.Width = checkBox.Text.Length * 7 + 24;
                x += checkBox.Width + 4;
                if (checkBox != checkBoxControlOut1 && checkBox != checkBoxControlOut3)
                    checkBox.CheckedChanged += new EventHandler(checkBoxControlOut_CheckedChanged);
                groupBoxDeviceControl.Controls.Add(checkBox);
            }
            checkBoxControlOut1.MouseClick += new MouseEventHandler(checkBoxControlOut1_MouseClick);
            checkBoxControlOut3.MouseClick += new MouseEventHandler(checkBoxControlOut3_MouseClick);

            buttonControlLearnRPM = new Button { Name = "buttonControlLearnRPM", Text = "Обучить обороты", Location = new Point(10, 80), Size = new Size(130, 25) };
            buttonControlLearnRPM.Click += new EventHandler(buttonControlLearnRPM_Click);
            buttonControlModuleClear = new Button { Name = "buttonControlModuleClear", Text = "Очистить модуль", Location = new Point(146, 80), Size = new Size(130, 25) };
            buttonControlModuleClear.Click += new EventHandler(buttonControlModuleClear_Click);
            comboBoxControlModule_Execute = new ComboBox { Name = "comboBoxControlModule_Execute", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(290, 82), Width = 100 };
            comboBoxControlModule_Execute.Items.AddRange(new object[] { CmdIndex.CLEAR, CmdIndex.LEARN, CmdIndex.REBOOT });
            comboBoxControlModule_Execute.SelectedIndex = 0;
            buttonControlModule_Execute = new Button { Name = "buttonControlModule_Execute", Text = "Выполнить", Location = new Point(396, 80), Size = new Size(90, 25) };
            buttonControlModule_Execute.Click += new EventHandler(buttonControlModule_Execute_Click);

            rebootModuleToolStripMenuItem = new ToolStripMenuItem("Перезагрузить модуль") { Name = "rebootModuleToolStripMenuItem" };
            rebootModuleToolStripMenuItem.Click += new EventHandler(rebootModuleToolStripMenuItem_Click);
            contextMenuStripStopButton = new ContextMenuStrip(components) { Name = "contextMenuStripStopButton" };
            contextMenuStripStopButton.Items.Add(rebootModuleToolStripMenuItem);
            splitButtonControlModule_Stop = new wyDay.Controls.SplitButton { Name = "splitButtonControlModule_Stop", Text = "Стоп", Location = new Point(500, 80), Size = new Size(90, 25),
                ShowSplit = true, SplitMenuStrip = contextMenuStripStopButton };
            splitButtonControlModule_Stop.Click += new EventHandler(splitButtonControlModule_Stop_Click);
            groupBoxDeviceControl.Controls.AddRange(new Control[] { buttonControlLearnRPM, buttonControlModuleClear, comboBoxControlModule_Execute,
                buttonControlModule_Execute, splitButtonControlModule_Stop });

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControlExtraDevices);
            Controls.Add(groupBoxDeviceControl);
            Name = "ESMServiceControl_State";
            Size = new Size(700, 500);
            Load += new EventHandler(ESMServiceControl_State_Load);
        }

        #endregion

        /// <summary>
        /// The timer and the Stop button's menu are created in this container, so they are disposed
        /// with it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timerCheckVisible;
        private System.Windows.Forms.SaveFileDialog saveFileDialogLog;
        private System.Windows.Forms.Label labelError;
        private System.Windows.Forms.Panel panelState;
        private System.Windows.Forms.GroupBox groupBoxDeviceControl;
        private System.Windows.Forms.Panel panelControlArrow13;
        private System.Windows.Forms.CheckBox checkBoxControlStartLed;
        private System.Windows.Forms.Panel panelControlArrow12;
        private System.Windows.Forms.Panel panelControlArrow11;
        private System.Windows.Forms.CheckBox checkBoxControlLIN2;
        private System.Windows.Forms.CheckBox checkBoxControlLIN1;
        private System.Windows.Forms.Label labelControlAllowWarning;
        private System.Windows.Forms.Button buttonControlModule_Execute;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboBoxControlModule_Execute;
        private System.Windows.Forms.Button buttonControlModuleClear;
        private System.Windows.Forms.Panel panelControlArrow10;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelControlArrow9;
        private System.Windows.Forms.Panel panelControlArrow8;
        private System.Windows.Forms.CheckBox checkBoxControlOut3;
        private System.Windows.Forms.CheckBox checkBoxControlOut2;
        private System.Windows.Forms.CheckBox checkBoxControlOut1;
        private System.Windows.Forms.Panel panelControlArrow7;
        private System.Windows.Forms.Panel panelControlArrow6;
        private System.Windows.Forms.Panel panelControlArrow5;
        private System.Windows.Forms.Panel panelControlArrow4;
        private System.Windows.Forms.CheckBox checkBoxControlOutSIREN;
        private System.Windows.Forms.CheckBox checkBoxControlOutDOP;
        private System.Windows.Forms.CheckBox checkBoxControlOutRELAY;
        private System.Windows.Forms.CheckBox checkBoxControlOutSTARTER;
        private System.Windows.Forms.Panel panelControlArrow3;
        private System.Windows.Forms.Panel panelControlArrow2;
        private System.Windows.Forms.Panel panelControlArrow1;
        private System.Windows.Forms.Panel panelControlArrow0;
        private System.Windows.Forms.CheckBox checkBoxControlOutACC;
        private System.Windows.Forms.CheckBox checkBoxControlAllow;
        private System.Windows.Forms.Button buttonControlLearnRPM;
        private System.Windows.Forms.CheckBox checkBoxControlOutIGN;
        private TradeWright.UI.Forms.TabControlExtra tabControlExtraDevices;
        private System.Windows.Forms.TabPage tabPageState;
        private System.Windows.Forms.TabPage tabPageCarData;
        private System.Windows.Forms.TabPage tabPageFullState;
        private System.Windows.Forms.Label labelEconomyBackTimeCounter;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label labelDTCCodes;
        private System.Windows.Forms.Label labelCarDataEconomy;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label labelCarDataSpeedMax;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label labelCarDataFrequencyMax;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label labelCarDataKilometrage;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label labelCarDataAccumulator;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label labelCarDataFuelLevel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label labelCarDataTemperature;
        private System.Windows.Forms.Label labelCarDataTemperatureName;
        private wyDay.Controls.SplitButton splitButtonControlModule_Stop;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripStopButton;
        private System.Windows.Forms.ToolStripMenuItem rebootModuleToolStripMenuItem;

	}

}
