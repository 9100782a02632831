using System.Collections.Generic;
using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// X21TM panel holding the command selector, the execute and clear buttons, and the output
    /// check boxes.
    /// </summary>
    public class X21TM_ServiceControl_ModuleControl : UserControl
    {
        private List<Panel> controlArrows;
        private Dictionary<CheckBox, int> controlCheckBoxes;
        private List<CheckBox> productionControlCheckBoxes;

        private System.ComponentModel.IContainer components;
        private wyDay.Controls.SplitButton splitButtonControlModule_Stop;
        private Label labelControlAllowWarning;
        private Button buttonControlModule_Execute;
        private Label label6;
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
        /// These values are fixed numbers, not positions: 8 and 14 to 16 are unused and Reboot is
        /// 255, so adding or reordering members must keep the existing values.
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
            StartDTCReading = 17,
            ClearImmoAndOdo = 18,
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
    }

    /// <summary>
    /// X21NG panel; it has more output check boxes than the X21TM one.
    /// </summary>
    public class X21NG_ServiceControl_ModuleControl : UserControl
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
        private Label label6;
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
            Out1Off = 14,
            Out2On = 15,
            Out2Off = 16,
            StartDTCReading = 17,
            ClearImmoAndOdo = 18,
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
    }
}
