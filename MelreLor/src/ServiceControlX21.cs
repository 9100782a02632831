/*
 * A module control lays out a command list, Stop and Clear buttons, a Learn RPM button that stays
 * disabled, and output check boxes. Each action writes the device's ModuleControl "Command" or
 * "Outputs" entry and then calls the sendControlData callback. The X21TM and X21NG subclasses
 * build their controls and command enums in InitializeComponent and pass them to
 * InitializeModuleControl, which stores the outputs map that SendOutputs reads before it
 * subscribes any check box event. The X21TM and X21NG state classes create their module control
 * with their own SendControlData and add it as a "Модуль" tab; the X21BT state classes add
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// A module control of an X21 unit's service panel: the command chosen in the list (a
    /// ControlCommands number), Stop and Clear (its ClearDTC), and the outputs checked (a bit each)
    /// go to the unit in the device's control data (ModuleControl), once control is allowed.
    /// </summary>
    public class X21ServiceControl_ModuleControl : UserControl
    {
        private readonly X21Device device;
        /// <summary>
        /// Called right after each write to ModuleControl. The state classes pass their
        /// SendControlData method.
        /// </summary>
        private readonly Action sendControlData;
        /// <summary>
        /// Maps each output check box to its bit number. It stays null until
        /// InitializeModuleControl runs.
        /// </summary>
        private Dictionary<CheckBox, int> outputs;

        /// <summary>
        /// Only stores its arguments. The subclass constructors then call InitializeComponent,
        /// which wires the controls through InitializeModuleControl.
        /// </summary>
        public X21ServiceControl_ModuleControl(X21Device device, Action sendControlData)
        {
            this.device = device;
            this.sendControlData = sendControlData;
        }

        /// <summary>
        /// Lays the controls out in a wrapping row and joins them; commands is the ControlCommands
        /// enum, outputs the output check boxes with their bits. Learn RPM has no X21 command.
        /// </summary>
        protected void InitializeModuleControl(Type commands, CheckBox allow, Label warning, Label label, ComboBox combo, Button execute,
            wyDay.Controls.SplitButton stop, Button clear, Button learnRPM, Dictionary<CheckBox, int> outputs)
        {
            this.outputs = outputs;
            allow.Text = "Разрешить управление";
            warning.Text = "Команды и выходы сразу уходят в модуль";
            warning.ForeColor = Color.Red;
            warning.Visible = false;
            label.Text = "Команда:";
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            // Enum.GetValues sorts by value, so Skip(1) drops NoCommand = 0. The X21TM list then
            // shows 15 commands and the X21NG list 22.
            combo.Items.AddRange(Enum.GetValues(commands).Cast<object>().Skip(1).ToArray());
            // Selecting index 0 needs at least one item, so the enum must define a member besides
            // its zero value.
            combo.SelectedIndex = 0;
            execute.Text = "Выполнить";
            // Convert.ToInt32 on the boxed enum gives its number; for example, Lock sends 1.
            execute.Click += (sender, e) => SendCommand(Convert.ToInt32(combo.SelectedItem));
            stop.Text = "Стоп";
            // Enum.Parse looks up a member by name and throws if the enum lacks "Stop"; both enums
            // define Stop = 5 and ClearDTC = 12.
            stop.Click += (sender, e) => SendCommand((int)Enum.Parse(commands, "Stop"));
            clear.Text = "Сбросить ошибки";
            clear.Click += (sender, e) => SendCommand((int)Enum.Parse(commands, "ClearDTC"));
            learnRPM.Text = "Обучение оборотам";
            // Learn RPM is left out of the controlled set, so ticking the allow box never enables
            // it.
            learnRPM.Enabled = false;
            foreach (CheckBox output in outputs.Keys)
                output.CheckedChanged += (sender, e) => SendOutputs();
            // Everything that sends starts disabled. The allow box is not in this set, so it
            // always stays usable.
            Control[] controlled = new Control[] { combo, execute, stop, clear }.Concat(outputs.Keys).ToArray();
            foreach (Control control in controlled)
                control.Enabled = false;
            allow.CheckedChanged += (sender, e) =>
            {
                warning.Visible = allow.Checked;
                foreach (Control control in controlled)
                    control.Enabled = allow.Checked;
            };
            FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            flow.Controls.AddRange(new Control[] { allow, label, combo, execute, stop, clear, learnRPM }.Concat(outputs.Keys).Concat(new[] { warning }).ToArray());
            foreach (Control control in flow.Controls)
                control.AutoSize = !(control is ComboBox);
            Controls.Add(flow);
        }

        private void SendCommand(int command)
        {
            // The int is stored as four bytes in machine order; on little-endian hardware, Stop
            // (5) is 05 00 00 00.
            device.ModuleControl["Command"].Value = BitConverter.GetBytes(command);
            sendControlData();
            // Resetting to 0 (NoCommand) after the send means a later output change does not
            // repeat the command.
            device.ModuleControl["Command"].Value = BitConverter.GetBytes(0);
        }

        private void SendOutputs()
        {
            // Shift binds tighter than OR, so each checked box adds 1 << bit. For example, DVR
            // (bit 0) and Siren (bit 1) together give 3, and Siren alone gives 2.
            device.ModuleControl["Outputs"].Value = BitConverter.GetBytes(outputs.Where(x => x.Key.Checked).Aggregate(0, (bits, x) => bits | 1 << x.Value));
            sendControlData();
        }
    }

    /// <summary>
    /// X21TM panel holding the command selector, the execute and clear buttons, and the output
    /// check boxes.
    /// </summary>
    public class X21TM_ServiceControl_ModuleControl : X21ServiceControl_ModuleControl
    {
        private List<Panel> controlArrows;
        private Dictionary<CheckBox, int> controlCheckBoxes;
        private List<CheckBox> productionControlCheckBoxes;

        private System.ComponentModel.IContainer components;
        private wyDay.Controls.SplitButton splitButtonControlModule_Stop;
        private Label labelControlAllowWarning;
        private Button buttonControlModule_Execute;
        private Label labelControlModule_Command;
        private ComboBox comboBoxControlModule_Execute;
        private Button buttonControlModuleClear;
        private Panel panelControlArrow5;
        private CheckBox checkBoxControlOutDVR;
        private CheckBox checkBoxControlOutSIREN;
        private Panel panelControlArrow2;
        private Panel panelControlArrow1;
        private Panel panelControlArrow0;
        private CheckBox checkBoxControlAllow;
        private Button buttonControlLearnRPM;

        public bool ProductionMode { get; set; }

        /// <summary>
        /// The base constructor runs first, so device and the callback are set before
        /// InitializeComponent hooks up the handlers.
        /// </summary>
        public X21TM_ServiceControl_ModuleControl(X21Device device, Action sendControlData) : base(device, sendControlData)
        {
            InitializeComponent();
        }

        /// <summary>
        /// DVR is bit 0 and Siren bit 1; these numbers decide which bits SendOutputs sets.
        /// </summary>
        private void InitializeComponent()
        {
            checkBoxControlAllow = new CheckBox();
            labelControlAllowWarning = new Label();
            labelControlModule_Command = new Label();
            comboBoxControlModule_Execute = new ComboBox();
            buttonControlModule_Execute = new Button();
            splitButtonControlModule_Stop = new wyDay.Controls.SplitButton();
            buttonControlModuleClear = new Button();
            buttonControlLearnRPM = new Button();
            controlCheckBoxes = new Dictionary<CheckBox, int> { { checkBoxControlOutDVR = new CheckBox { Text = "DVR" }, 0 }, { checkBoxControlOutSIREN = new CheckBox { Text = "Сирена" }, 1 } };
            InitializeModuleControl(typeof(ControlCommands), checkBoxControlAllow, labelControlAllowWarning, labelControlModule_Command, comboBoxControlModule_Execute, buttonControlModule_Execute,
                splitButtonControlModule_Stop, buttonControlModuleClear, buttonControlLearnRPM, controlCheckBoxes);
            Name = "X21TM_ServiceControl_ModuleControl";
        }

        /// <summary>
        /// These values are fixed numbers, not positions: 8 and 14 to 16 are unused and Reboot is
        /// 255, so adding or reordering members must keep the existing values.
        /// </summary>
        private enum ControlCommands : int
        {
            /// <summary>
            /// The combo list leaves this value out, and SendCommand writes it back after every
            /// command.
            /// </summary>
            NoCommand = 0,
            Lock = 1,
            Unlock = 2,
            OpenLuggage = 3,
            Start = 4,
            Stop = 5,
            LockEngineOn = 6,
            LockEngineOff = 7,
            ValetOn = 9,
            ValetOff = 10,
            Find = 11,
            ClearDTC = 12,
            Out1On = 13,
            StartDTCReading = 17,
            ClearImmoAndOdo = 18,
            /// <summary>
            /// Because GetValues sorts by value, Reboot is shown last in the list.
            /// </summary>
            Reboot = 255,
        }
    }

    /// <summary>
    /// Panel state for X21TM: holds its module control, graph control and alarm flag data.
    /// </summary>
    internal class X21TM_ServiceControl_State : X21ServiceControl_State
    {
        private CarDataGraphControl carDataGraphControl;
        private X21TM_ServiceControl_ModuleControl moduleControl;
        private byte[] CoreStatusData;
        private string[] alarmFlagsNames;
        private List<string> alarmInputsNames;
        private List<int> alarmFlagsOffsets;
        private ushort[] alarmFlagsValues;

        public X21TM_ServiceControl_State(X21Device device) : base(device)
        {
            // The method group becomes the Action, so this module control sends through this
            // state's SendControlData.
            moduleControl = new X21TM_ServiceControl_ModuleControl(device, SendControlData) { Dock = DockStyle.Fill };
            // The page is added to the base class's TabControlModuleControl.
            TabControlModuleControl.TabPages.Add(new TabPage("Модуль") { Controls = { moduleControl } });
        }
    }

    /// <summary>
    /// X21NG panel; it has more output check boxes than the X21TM one.
    /// </summary>
    public class X21NG_ServiceControl_ModuleControl : X21ServiceControl_ModuleControl
    {
        private List<Panel> controlArrows;
        private Dictionary<CheckBox, int> controlCheckBoxes;
        private List<CheckBox> productionControlCheckBoxes;

        private System.ComponentModel.IContainer components;
        private wyDay.Controls.SplitButton splitButtonControlModule_Stop;
        private Panel panelControlArrow13;
        private CheckBox checkBoxControlOut2;
        private Panel panelControlArrow12;
        private Panel panelControlArrow11;
        private CheckBox checkBoxControlOutFrontGlassHeater;
        private CheckBox checkBoxControlOutIndication;
        private Label labelControlAllowWarning;
        private Button buttonControlModule_Execute;
        private Label labelControlModule_Command;
        private ComboBox comboBoxControlModule_Execute;
        private Button buttonControlModuleClear;
        private Panel panelControlArrow10;
        private Panel panelControlArrow9;
        private Panel panelControlArrow8;
        private CheckBox checkBoxControlOutDoor;
        private CheckBox checkBoxControlOut1;
        private CheckBox checkBoxControlOutLock;
        private Panel panelControlArrow7;
        private Panel panelControlArrow6;
        private Panel panelControlArrow5;
        private Panel panelControlArrow4;
        private CheckBox checkBoxControlOutDVR;
        private CheckBox checkBoxControlOutSIREN;
        private CheckBox checkBoxControlLockEngine;
        private CheckBox checkBoxControlOutSTARTER;
        private Panel panelControlArrow3;
        private Panel panelControlArrow2;
        private Panel panelControlArrow1;
        private Panel panelControlArrow0;
        private CheckBox checkBoxControlOutACC;
        private CheckBox checkBoxControlAllow;
        private Button buttonControlLearnRPM;
        private CheckBox checkBoxControlOutIGN;
        private Panel panelControlArrow15;
        private Panel panelControlArrow14;
        private CheckBox checkBoxControlBuzzer;
        private CheckBox checkBoxControlLedGreen;
        private CheckBox checkBoxControlGPSPwr;
        private Panel panelControlArrow16;

        public bool ProductionMode { get; set; }

        /// <summary>
        /// The base constructor stores device and the callback before InitializeComponent runs.
        /// </summary>
        public X21NG_ServiceControl_ModuleControl(X21Device device, Action sendControlData) : base(device, sendControlData)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each box's bit is its position in boxes: Out1 is 0 and GPS power is 14. ACC (2) and IGN
        /// (3) together give 12, so reordering the array changes the bits sent.
        /// </summary>
        private void InitializeComponent()
        {
            checkBoxControlAllow = new CheckBox();
            labelControlAllowWarning = new Label();
            labelControlModule_Command = new Label();
            comboBoxControlModule_Execute = new ComboBox();
            buttonControlModule_Execute = new Button();
            splitButtonControlModule_Stop = new wyDay.Controls.SplitButton();
            buttonControlModuleClear = new Button();
            buttonControlLearnRPM = new Button();
            CheckBox[] boxes =
            {
                checkBoxControlOut1 = new CheckBox { Text = "Выход 1" }, checkBoxControlOut2 = new CheckBox { Text = "Выход 2" },
                checkBoxControlOutACC = new CheckBox { Text = "ACC" }, checkBoxControlOutIGN = new CheckBox { Text = "IGN" },
                checkBoxControlOutSTARTER = new CheckBox { Text = "Стартер" }, checkBoxControlLockEngine = new CheckBox { Text = "Блокировка двигателя" },
                checkBoxControlOutLock = new CheckBox { Text = "Замок" }, checkBoxControlOutDoor = new CheckBox { Text = "Двери" },
                checkBoxControlOutSIREN = new CheckBox { Text = "Сирена" }, checkBoxControlBuzzer = new CheckBox { Text = "Зуммер" },
                checkBoxControlOutIndication = new CheckBox { Text = "Индикация" }, checkBoxControlLedGreen = new CheckBox { Text = "Зелёный светодиод" },
                checkBoxControlOutFrontGlassHeater = new CheckBox { Text = "Обогрев стекла" }, checkBoxControlOutDVR = new CheckBox { Text = "DVR" },
                checkBoxControlGPSPwr = new CheckBox { Text = "Питание GPS" },
            };
            controlCheckBoxes = boxes.Select((x, i) => new { x, i }).ToDictionary(x => x.x, x => x.i);
            InitializeModuleControl(typeof(ControlCommands), checkBoxControlAllow, labelControlAllowWarning, labelControlModule_Command, comboBoxControlModule_Execute, buttonControlModule_Execute,
                splitButtonControlModule_Stop, buttonControlModuleClear, buttonControlLearnRPM, controlCheckBoxes);
            Name = "X21NG_ServiceControl_ModuleControl";
        }

        /// <summary>
        /// Uses the same values as the X21TM list wherever both define a command, and adds on/off
        /// pairs for outputs and DVR; 8, 19 and 20 are unused.
        /// </summary>
        private enum ControlCommands : int
        {
            NoCommand = 0,
            Lock = 1,
            Unlock = 2,
            OpenLuggage = 3,
            Start = 4,
            Stop = 5,
            LockEngineOn = 6,
            LockEngineOff = 7,
            ValetOn = 9,
            ValetOff = 10,
            Find = 11,
            ClearDTC = 12,
            Out1On = 13,
            /// <summary>
            /// From 14 to 16 this list adds the Out1 off and Out2 on/off commands, numbers that the
            /// X21TM list leaves unused.
            /// </summary>
            Out1Off = 14,
            Out2On = 15,
            Out2Off = 16,
            StartDTCReading = 17,
            ClearImmoAndOdo = 18,
            /// <summary>
            /// Out3 and DVR continue from 21 to 24, so 19 and 20 stay free between ClearImmoAndOdo
            /// and Out3On.
            /// </summary>
            Out3On = 21,
            Out3Off = 22,
            DVROn = 23,
            DVROff = 24,
            Reboot = 255,
        }
    }

    /// <summary>
    /// Panel state for X21NG: holds its module control, graph control and alarm flag data.
    /// </summary>
    internal class X21NG_ServiceControl_State : X21ServiceControl_State
    {
        private CarDataGraphControl carDataGraphControl;
        private X21NG_ServiceControl_ModuleControl moduleControl;
        private byte[] CoreStatusData;
        private string[] alarmFlagsNames;
        private List<string> alarmInputsNames;
        private List<int> alarmFlagsOffsets;
        private ushort[] alarmFlagsValues;

        public X21NG_ServiceControl_State(X21Device device) : base(device)
        {
            // Built the same way as the X21TM panel, with this state's SendControlData as the
            // callback.
            moduleControl = new X21NG_ServiceControl_ModuleControl(device, SendControlData) { Dock = DockStyle.Fill };
            TabControlModuleControl.TabPages.Add(new TabPage("Модуль") { Controls = { moduleControl } });
        }
    }

    /// <summary>X21BT panel: the base service page.</summary>
    internal class X21BT_NORSAVIAOneWarrior_ServiceControl_State : X21ServiceControl_State
    {
        /// <summary>
        /// Takes only the base service page, with no module control tab.
        /// </summary>
        public X21BT_NORSAVIAOneWarrior_ServiceControl_State(X21Device device) : base(device)
        {
        }
    }

    /// <summary>X21BT's PPD42NS sensor panel: the base service page.</summary>
    internal class PPD42NS_ButtonControl_State : X21ServiceControl_State
    {
        /// <summary>
        /// Like the other X21BT panel state, this adds nothing to the base page.
        /// </summary>
        public PPD42NS_ButtonControl_State(X21Device device) : base(device)
        {
        }
    }
}
