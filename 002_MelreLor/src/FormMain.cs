using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ESMAPILib;
using BDCreator;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Gma = GMap.NET.WindowsForms;
using Geolocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seagull.BarTender.Print;
using NORSAVIA_Bin;
using ZedGraph;
using TradeWright.UI.Forms;
using Xml2CSharp;
using Timer = System.Windows.Forms.Timer;

namespace MelreLor
{
    public partial class FormMain : Form
    {
        #region Fields

        public bool requestProcessPrelearnedState;
        private IUtils utils;
        private List<DeviceProvider> providers;
        private AccountSettings formAccountSettings;
        private DeviceService formService;
        /// <summary>
        /// Timer is aliased to System.Windows.Forms.Timer because System.Threading is also
        /// imported. Tick therefore runs on the UI thread and may touch controls directly.
        /// </summary>
        private Timer timerDeviceEvents;
        private Timer timerDeviceSelector;
        private Timer checkDeviceChanges;
        private Timer timerCheckDeviceSettingsPanel;
        private Timer timerAutoApply;
        private Timer timerTaskProgress;
        private Timer timerHideTaskProgress;
        private CountDownTimer timerWebProviderAutoDisconnect;
        private bool timerWebProviderAutoDisconnectStartedByProvider;
        private DeviceSelectorEvents selectorEvents;
        public Settings settings;
        private SampleDeviceProvider sampleProvider;
        private CANAnalyzer canAnalyzer;
        private DeviceRegistration deviceRegistrationForm;
        private bool settingsTabModificationInProgress;
        private bool buttonApplyPressed;
        /// <summary>
        /// Uses the default string comparer, so keys are case-sensitive. Add with an existing key
        /// throws, while the indexer overwrites.
        /// </summary>
        private Dictionary<string, PositionInfo> mapPositions;
        private bool textBoxSelfChanged;
        private string appName;
        private string versionInfoPath;
        private string fwFilePath;
        private string fwXMLFilePath;
        private GlobalMouseHandler globalMouseHandler;
        private Manufacturier manufacturier;
        private Model model;
        private Modification modification;
        private bool defaultModificationLoaded;

        #endregion
        #region Controls

        private IContainer components;
        private FlowLayoutPanel panelBreadcrumbs;
        private LinkLabel linkLabelAll;
        private Label labelToManuf;
        private LinkLabel linkLabelManuf;
        private Label labelToModel;
        private LinkLabel linkLabelModel;
        private Label labelToModif;
        private LinkLabel linkLabelModif;
        private Panel panelSelector;
        private ListView listViewManuf;
        private Label label3;
        private Label label2;
        private Label label1;
        private ListView listViewModif;
        private ListView listViewModel;
        private ColumnHeader columnHeaderModel;
        private ColumnHeader columnHeaderManuf;
        private ColumnHeader columnHeaderModif;
        private Panel panelWork;
        private Panel panelDocs;
        private TabControl tabControlDocs;
        private Panel panelSettings;
        private Label labelPanelSettings;
        private RadioButton radioButtonDocScale4;
        private RadioButton radioButtonDocScale2;
        private RadioButton radioButtonDocScale1;
        private Button buttonApplyAll;
        private PictureBox pictureBoxLogo;
        private TabPage tabPageDocTree;
        private TreeView treeViewDocTree;
        private PictureBox pictureBoxDocTree;
        private TextBox textBoxDocName;
        private OpenFileDialog openFileDialogDocTree;
        private Button buttonTreeDocExport;
        private Button buttonDocTreeDown;
        private Button buttonDocTreeUp;
        private Button buttonDocTreeRemove;
        private Button buttonDocTreeAdd;
        private Button buttonReadLearnData;
        private Button buttonCalcKey;
        private Panel panelProgress;
        private ProgressBar progressBarProgress;
        private Button buttonCancel;
        private Timer timerGetProgress;
        private OpenFileDialog openFileDialogFirmware;
        private Timer timerProcessPreLearnedState;
        private ToolStrip toolStripDeviceSelector;
        private TabControlExtra tabControlExtraDevices;
        private TabPage tabPage1;
        private SplitContainer splitContainerWork;
        private ToolStripButton toolStripButtonProviderSettings;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripDropDownButton toolStripDropDownButtonObject;
        private ToolStripSeparator toolStripSeparator2;
        private StatusStrip statusStripTask;
        private ToolStripProgressBar toolStripProgressBarTask;
        private ToolStripStatusLabel toolStripStatusLabelTask;
        private ToolStripStatusLabel toolStripStatusLabelDeviceOnlineInfo;
        private ContextMenuStrip contextMenuStripTask;
        private ToolStripMenuItem toolStripMenuItemCancelTask;
        private ToolStripMenuItem toolStripMenuItemObjectName;
        private ToolStripSeparator toolStripSeparator3;
        private OpenFileDialog openFileDialogFiles;
        private ToolStripStatusLabel toolStripStatusLabelSeparator;
        private LinkLabel linkLabelOnlineHelp;
        private ToolStripButton toolStripButtonStartConnection;
        private ToolStripLabel toolStripLabelConnectionState;
        private LinkLabel linkLabelService;
        private PictureBox pictureBoxLogo2;

        #endregion
        #region Types

        // Режим работы (автозапуск или имобилайзер)
        private enum WorkMode
        {
            /// <summary>
            /// As the first member it has the value 0, so an unassigned WorkMode field reads as
            /// Autostart.
            /// </summary>
            Autostart, // автозапуск по умолчанию
            ImmoPass // ключ имобилайзера
        }

        /// <summary>
        /// Queued selector events carry a type, a payload and a priority. They are held in two
        /// lists, with a separate lock object beside the first.
        /// </summary>
        private class DeviceSelectorEvents
        {
            private object eventsPreBufLocker;
            private List<DeviceSelectorEvent> eventsPreBuf;
            private List<DeviceSelectorEvent> events;
            /// <summary>
            /// A System.Threading.Semaphore is not reentrant. A thread that waits on it twice
            /// without releasing in between can block itself.
            /// </summary>
            private Semaphore executionLocker;

            public class DeviceSelectorEvent
            {
                public EventType Type;
                /// <summary>
                /// Typed as object, so a handler must cast it to whatever the event's Type carries.
                /// A wrong cast fails only at run time.
                /// </summary>
                public object Param;
                public int Priority;
            }

            public enum EventType
            {
                DeviceArrival,
                DeviceRemoved,
                UpdateDeviceInfo,
                SelectObject,
                AddDeviceToSettings,
                SelectModificationByDevices,
                SelectModification,
                GoToWorkWithModification,
                GoToWorkWithSelector,
                SettingsTypeChanged,
                Settings_OnUpdateOptions,
                LearnStateChanged
            }
        }
        #endregion
        #region Static Methods

        /// <summary>
        /// With the default CharSet the runtime binds MessageBoxTimeoutA, so text and title are
        /// converted to the ANSI code page. The box closes by itself after the given milliseconds.
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code right after the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBoxTimeout", SetLastError = true)]
        static extern int MessageBoxTimeout(IntPtr hwnd, string text, string title, uint type, Int16 wLanguageId, Int32 milliseconds);

        #endregion

        /// <summary>
        /// None of the fields above has an initializer. Anything InitializeComponent does not
        /// assign stays null or false until set later.
        /// </summary>
        public FormMain()
        {
            this.InitializeComponent();
        }
    }
}
