/*
 * Runs the main window: the user picks a manufacturier, a model and a modification in the
 * selector, and devices from the sample, USB and (with a saved login) remote providers appear as
 * tabs whose settings panels fill the work area. Provider callbacks can come from other threads,
 * so arrivals, removals and option updates are only queued in DeviceSelectorEvents, and
 * timerDeviceEvents handles them on the UI thread through HandleSelectorEvent. Settings edited for
 * a device become tasks that wait for Apply, when Settings_OnApplySettings triggers them on each
 * device held by the settings. Task progress is stored under a lock and shown by
 * timerTaskProgress. FormMain_Load must run before the other handlers, because it creates the
 * queue, the Settings object and the providers they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
        /// <summary>
        /// Created in FormMain_Load only when a login is saved, together with webProvider, so it
        /// stays null whenever webProvider is null.
        /// </summary>
        private CountDownTimer timerWebProviderAutoDisconnect;
        /// <summary>
        /// True only while the remote provider reports Connected and NoAutoDisconnect is off.
        /// Provider_OnChangeTaskProgress restarts the countdown only while this is set, so task
        /// activity never starts it on a stopped or exempt provider.
        /// </summary>
        private bool timerWebProviderAutoDisconnectStartedByProvider;
        private DeviceSelectorEvents selectorEvents;
        /// <summary>
        /// Assigned in FormMain_Load, not in the constructor, so it is null until the form has
        /// loaded.
        /// </summary>
        public Settings settings;
        private SampleDeviceProvider sampleProvider;
        /// <summary>
        /// Also held in providers; it is compared by reference with the provider that raises a
        /// callback, to pick out the remote units.
        /// </summary>
        private WebDeviceProvider webProvider;
        /// <summary>Inactivity (ms) after which the remote units' provider is closed.</summary>
        private const double webProviderAutoDisconnectTimeout = 10 * 60 * 1000;
        private CANAnalyzer canAnalyzer;
        private DeviceRegistration deviceRegistrationForm;
        private bool settingsTabModificationInProgress;
        /// <summary>
        /// Set by buttonApplyAll_Click and cleared only in Settings_OnApplySettings.
        /// </summary>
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
        /// <summary>
        /// The current choice. Only ShowChoice assigns these three fields; the selector handlers
        /// read them to build the next level.
        /// </summary>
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
            /// <summary>
            /// Guards eventsPreBuf only. The events list is touched only inside Process, which the
            /// semaphore keeps to one caller at a time.
            /// </summary>
            private object eventsPreBufLocker;
            private List<DeviceSelectorEvent> eventsPreBuf;
            /// <summary>
            /// Events already moved out of the pre-buffer and waiting for the handler; it lives
            /// across Process calls only if a handler throws.
            /// </summary>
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
                /// <summary>
                /// Higher values are handled first. Every Add in this window passes no priority, so
                /// all events get 0 and are handled in arrival order.
                /// </summary>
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

            public DeviceSelectorEvents()
            {
                eventsPreBufLocker = new object();
                eventsPreBuf = new List<DeviceSelectorEvent>();
                events = new List<DeviceSelectorEvent>();
                executionLocker = new Semaphore(1, 1);
            }

            /// <summary>
            /// Called from any thread: the event waits in the pre-buffer until the UI thread takes it.
            /// </summary>
            public void Add(EventType type, object param, int priority = 0)
            {
                lock (eventsPreBufLocker)
                {
                    eventsPreBuf.Add(new DeviceSelectorEvent { Type = type, Param = param, Priority = priority });
                }
            }

            /// <summary>
            /// Handles the waiting events on the calling (UI) thread, the highest priority first and
            /// of equal priorities the oldest first. A device removed before its arrival was handled
            /// drops both, with whatever else was queued for it. A handler that shows a dialog lets
            /// the timer tick again: that tick returns at once instead of handling events twice.
            /// </summary>
            public void Process(Action<DeviceSelectorEvent> handler)
            {
                // A zero timeout makes the check non-blocking: if another Process call on the
                // stack holds the semaphore, this call handles nothing.
                if (!executionLocker.WaitOne(0))
                    return;
                try
                {
                    // The pre-buffer is drained again on each round, so events that a handler adds
                    // (DeviceArrival queues AddDeviceToSettings) are handled in the same call. The
                    // loop ends only when both lists are empty.
                    while (true)
                    {
                        lock (eventsPreBufLocker)
                        {
                            foreach (DeviceSelectorEvent e in eventsPreBuf)
                            {
                                // Param is compared with object ==, that is by reference. Example:
                                // pre-buffer [Arrival d, Update d, Removed d] gives events
                                // [Arrival d, Update d], then the removal clears every entry whose
                                // Param is d and is not queued itself. A removal with no pending
                                // arrival is queued normally.
                                if (e.Type == EventType.DeviceRemoved && events.Any(x => x.Type == EventType.DeviceArrival && x.Param == e.Param))
                                    events.RemoveAll(x => x.Param == e.Param);
                                else
                                    events.Add(e);
                            }
                            // Cleared while still under the lock, so an Add from another thread
                            // lands either in this batch or in the next round, never between.
                            eventsPreBuf.Clear();
                        }
                        // OrderByDescending is a stable sort, so the first of the highest
                        // priorities wins. Example: priorities [0, 2, 0] pick the 2, then the
                        // first 0.
                        DeviceSelectorEvent next = events.OrderByDescending(x => x.Priority).FirstOrDefault();
                        if (next == null)
                            break;
                        // Removed before the handler runs, so a handler that throws does not leave
                        // its event to be handled again.
                        events.Remove(next);
                        handler(next);
                    }
                }
                finally
                {
                    // Released in finally, so an exception from a handler still frees the queue
                    // for the next tick; the exception itself goes on to the timer's Tick.
                    executionLocker.Release();
                }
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

        #region Start and vehicle selection

        private void FormMain_Load(object sender, EventArgs e)
        {
            selectorEvents = new DeviceSelectorEvents();
            settings = new Settings();
            // Option updates are queued rather than handled here, so the settings panel is
            // refreshed on the UI thread by the next tick.
            settings.OnUpdateOptions += (s, param) => selectorEvents.Add(DeviceSelectorEvents.EventType.Settings_OnUpdateOptions, param);
            settings.OnApplySettings += Settings_OnApplySettings;

            sampleProvider = new SampleDeviceProvider();
            // The order of this list is the order in which providers are opened, closed and told
            // about USB changes.
            providers = new List<DeviceProvider> { sampleProvider, new USBDeviceProvider_ESM(), new USBDeviceProvider_X21() };
            // The account's remote units, once an account is saved.
            if (Properties.Settings.Default.Login != "")
            {
                // Built from the values saved at this point. The account dialog saves new values
                // but does not rebuild this provider, so they are used from the next load.
                webProvider = new WebDeviceProvider(Properties.Settings.Default.RemoteServerAddress, Properties.Settings.Default.RemoteServerPort,
                    Properties.Settings.Default.Login, Properties.Settings.Default.Password, Properties.Settings.Default.ID);
                providers.Add(webProvider);
                // The second argument is passed as false; CountDownTimer's code is not in this
                // window, so its meaning is left to that class.
                timerWebProviderAutoDisconnect = new CountDownTimer(webProviderAutoDisconnectTimeout, false);
                // BeginInvoke makes the close run on the UI thread, whatever thread raises
                // CountDownEnd.
                timerWebProviderAutoDisconnect.CountDownEnd += (s, e) => BeginInvoke((Action)(() => webProvider.CloseProvider()));
            }
            foreach (DeviceProvider provider in providers)
            {
                // Arrivals and removals are only queued here, with the Device as Param, so that a
                // removal can cancel its own pending arrival in DeviceSelectorEvents.Process.
                provider.OnDeviceArrival += device => selectorEvents.Add(DeviceSelectorEvents.EventType.DeviceArrival, device);
                provider.OnDeviceRemoved += device => selectorEvents.Add(DeviceSelectorEvents.EventType.DeviceRemoved, device);
                provider.OnChangeProviderState += Provider_OnChangeProviderState;
                provider.OnChangeTaskProgress += Provider_OnChangeTaskProgress;
            }

            UsbNotification.USBChanged += UsbNotification_USBChanged;
            // Handle is read here, so the window handle exists before USB notices are registered.
            CallUser32(() => UsbNotification.RegisterUsbDeviceNotification(Handle));

            // Starts at the manufacturier list with nothing chosen, which also hides the work
            // panel.
            ShowSelector(null, null);
            // Started only after selectorEvents and settings exist, since each tick uses both.
            timerDeviceEvents.Start();
            // Without AutoConnect the remote provider stays closed until the connection button is
            // checked.
            if (webProvider != null && Properties.Settings.Default.AutoConnect)
                webProvider.OpenProvider();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopped first, so no queued event is handled while the providers are being closed.
            timerDeviceEvents.Stop();
            UsbNotification.USBChanged -= UsbNotification_USBChanged;
            CallUser32(UsbNotification.UnregisterUsbDeviceNotification);
            // Every provider is closed, including ones never opened.
            foreach (DeviceProvider provider in providers)
                provider.CloseProvider();
        }

        /// <summary>
        /// Lists the manufacturiers, or the models of one, or the modifications of one model, and
        /// the breadcrumbs back to them.
        /// </summary>
        private void ShowSelector(Manufacturier manufacturier, Model model)
        {
            ShowChoice(manufacturier, model, null);
            // Distinct shows each name once. Activating a name then takes the first entry with
            // that name, so duplicates by name cannot be told apart here.
            FillList(listViewManuf, settings.GetManufacturiers().Select(x => x.Name).Distinct().ToArray(), manufacturier?.Name);
            FillList(listViewModel, manufacturier != null ? settings.GetModels(manufacturier).Select(x => x.Name).Distinct().ToArray() : new string[0], model?.Name);
            // Modifications are listed by Id with the Modification itself in Tag, so activation
            // needs no lookup by name.
            listViewModif.Items.Clear();
            if (model != null)
                foreach (Modification modif in settings.GetModifications(model))
                    listViewModif.Items.Add(new ListViewItem(modif.Id) { Tag = modif });
        }

        /// <summary>
        /// Keeps the choice and shows it in the breadcrumbs: the selector while no modification is
        /// chosen, the work panel once one is.
        /// </summary>
        private void ShowChoice(Manufacturier manufacturier, Model model, Modification modification)
        {
            // The fields are set before the labels, and the two panels swap on modification alone:
            // exactly one of panelSelector and panelWork is visible.
            this.manufacturier = manufacturier;
            this.model = model;
            this.modification = modification;
            linkLabelManuf.Text = manufacturier?.Name;
            linkLabelModel.Text = model?.Name;
            linkLabelModif.Text = modification?.Id;
            labelToManuf.Visible = linkLabelManuf.Visible = manufacturier != null;
            labelToModel.Visible = linkLabelModel.Visible = model != null;
            labelToModif.Visible = linkLabelModif.Visible = modification != null;
            panelSelector.Visible = modification == null;
            panelWork.Visible = modification != null;
        }

        /// <summary>
        /// Clears the list and marks the item equal to selected. A null selected marks nothing;
        /// duplicate names were removed by Distinct beforehand.
        /// </summary>
        private static void FillList(ListView listView, string[] names, string selected)
        {
            listView.Items.Clear();
            foreach (string name in names)
                listView.Items.Add(name).Selected = name == selected;
        }

        private void listViewManuf_ItemActivate(object sender, EventArgs e)
        {
            // ItemActivate fires on a selected item, so index 0 exists; with several selected, the
            // first one wins.
            string name = listViewManuf.SelectedItems[0].Text;
            ShowSelector(settings.GetManufacturiers().First(x => x.Name == name), null);
        }

        private void listViewModel_ItemActivate(object sender, EventArgs e)
        {
            string name = listViewModel.SelectedItems[0].Text;
            // Uses the manufacturier kept by ShowChoice, so the model list is always that of the
            // current breadcrumb.
            ShowSelector(manufacturier, settings.GetModels(manufacturier).First(x => x.Name == name));
        }

        private void listViewModif_ItemActivate(object sender, EventArgs e)
        {
            // Example: CarIdSearch "A B" splits into two IDs and shows the query, and the chosen
            // one becomes CarId. A single ID, or a null or blank string, skips the dialog and
            // leaves CarId as it was. The first ID, converted by Utils.X2UInt32 and narrowed to
            // ushort, is passed as the initial value.
            Modification modif = (Modification)listViewModif.SelectedItems[0].Tag;
            // A modification of several car IDs: the user says which hardware variant is fitted.
            string[] ids = modif.CarIdSearch?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids != null && ids.Length > 1)
                using (ListBoxQuery query = new ListBoxQuery(modif.Id, null, ids, (ushort)Utils.X2UInt32(ids[0])))
                    modif.CarId = query.ShowDialogSelectModification();
            // The settings take the modification before ShowWork, so the settings panel built
            // there already sees it.
            settings.SelectModification(modif);
            ShowWork(manufacturier, model, modif);
        }

        private void linkLabelAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowSelector(null, null);
        }

        private void linkLabelManuf_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowSelector(manufacturier, null);
        }

        private void linkLabelModel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Back to the modification list; ShowChoice clears the form's modification but
            // settings keeps its own, so a later AddDeviceToSettings can reopen the work panel.
            ShowSelector(manufacturier, model);
        }

        /// <summary>
        /// The work panel of the chosen modification, with the selected device's settings panel.
        /// </summary>
        private void ShowWork(Manufacturier manufacturier, Model model, Modification modification)
        {
            ShowChoice(manufacturier, model, modification);
            ShowSettingsPanel();
        }

        #endregion
        #region Devices

        private Device SelectedDevice
        {
            // Null when no tab is selected or the selected tab's Tag is not a Device.
            get { return tabControlExtraDevices.SelectedTab?.Tag as Device; }
        }

        private void toolStripButtonStartConnection_Click(object sender, EventArgs e)
        {
            // All providers follow the button together. Provider_OnChangeProviderState sets
            // Checked from whichever provider reported last.
            foreach (DeviceProvider provider in providers)
            {
                if (toolStripButtonStartConnection.Checked)
                    provider.OpenProvider();
                else
                    provider.CloseProvider();
            }
        }

        /// <summary>
        /// USB notices are registered through user32, which only Windows has: elsewhere the window
        /// goes on without them, and a notice forwarded to WndProc is handled all the same.
        /// </summary>
        private static void CallUser32(Action action)
        {
            try
            {
                action();
            }
            catch (TypeLoadException)
            {
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Every message goes to the base handler first, then to UsbNotification, which picks
            // out the ones it needs.
            base.WndProc(ref m);
            UsbNotification.WndProc(ref m);
        }

        /// <summary>
        /// A USB device was plugged in or out: the providers look again for their devices.
        /// </summary>
        private void UsbNotification_USBChanged(object sender, USBChangedArgs e)
        {
            foreach (DeviceProvider provider in providers)
                provider.ProcessUSBChanged(e);
        }

        /// <summary>
        /// The remote units' provider, once connected, is closed after a time with no task on its
        /// units, unless NoAutoDisconnect is set.
        /// </summary>
        private void Provider_OnChangeProviderState(DeviceProvider provider, DeviceProvider.ProviderState state, int progress, string description)
        {
            // The countdown runs only for the remote provider. Example: Connected with
            // NoAutoDisconnect off starts it; any other state stops it and clears the flag, so
            // progress reports can no longer restart it.
            if (provider == webProvider)
            {
                timerWebProviderAutoDisconnectStartedByProvider = state == DeviceProvider.ProviderState.Connected && !Properties.Settings.Default.NoAutoDisconnect;
                if (timerWebProviderAutoDisconnectStartedByProvider)
                    timerWebProviderAutoDisconnect.Start();
                else
                    timerWebProviderAutoDisconnect.Stop();
            }
            // Provider states can be reported off the UI thread, so the toolbar is updated through
            // BeginInvoke. The label reads, for example, "Connected: text", or just "Connected"
            // when description is null.
            BeginInvoke((Action)(() =>
            {
                toolStripLabelConnectionState.Text = description == null ? state.ToString() : $"{state}: {description}";
                toolStripButtonStartConnection.Checked = state != DeviceProvider.ProviderState.Stopped;
            }));
        }

        private void timerDeviceEvents_Tick(object sender, EventArgs e)
        {
            // Process returns at once if an earlier tick is still handling events, for instance
            // while a handler shows a dialog.
            selectorEvents.Process(HandleSelectorEvent);
        }

        private void HandleSelectorEvent(DeviceSelectorEvents.DeviceSelectorEvent selectorEvent)
        {
            // Null for events whose Param is not a Device; only the device cases below use it.
            Device device = selectorEvent.Param as Device;
            // The switch has no default, so event types without a case are dequeued and dropped
            // here.
            switch (selectorEvent.Type)
            {
                case DeviceSelectorEvents.EventType.DeviceArrival:
                    // The placeholder page leaves once a device arrives; the DeviceRemoved case
                    // puts it back when the last tab goes.
                    tabControlExtraDevices.TabPages.Remove(tabPage1);
                    tabControlExtraDevices.TabPages.Add(new TabPage(device.ToString()) { Tag = device });
                    toolStripDropDownButtonObject.DropDownItems.Add(new ToolStripMenuItem(device.ToString(), null, toolStripMenuItemDevice_Click) { Tag = device });
                    device.OnUpdateData += Device_OnUpdateData;
                    // Queued rather than handled now, so it runs in a later round of the same
                    // Process call, after the events already waiting with the same priority.
                    selectorEvents.Add(DeviceSelectorEvents.EventType.AddDeviceToSettings, device);
                    break;
                case DeviceSelectorEvents.EventType.AddDeviceToSettings:
                    settings.AddDevice(device);
                    // With no modification chosen yet, the settings try to pick one from the
                    // devices present; if one is found, the work panel opens on it.
                    if (settings.Modification == null)
                        settings.SelectModificationByDevices();
                    if (settings.Modification != null)
                        ShowWork(settings.Manufacturier, settings.Model, settings.Modification);
                    break;
                // Undoes the arrival step by step: the data handler, the panel, the settings
                // entry, then every tab and menu item tagged with this device. The ToArray copies
                // let items be removed while iterating.
                case DeviceSelectorEvents.EventType.DeviceRemoved:
                    device.OnUpdateData -= Device_OnUpdateData;
                    device.DestroySettingsPanel();
                    settings.RemoveDevice(device);
                    foreach (TabPage page in tabControlExtraDevices.TabPages.Cast<TabPage>().Where(x => x.Tag == device).ToArray())
                        tabControlExtraDevices.TabPages.Remove(page);
                    foreach (ToolStripItem item in toolStripDropDownButtonObject.DropDownItems.Cast<ToolStripItem>().Where(x => x.Tag == device).ToArray())
                        toolStripDropDownButtonObject.DropDownItems.Remove(item);
                    if (tabControlExtraDevices.TabCount == 0)
                        tabControlExtraDevices.TabPages.Add(tabPage1);
                    deviceRegistrationForm?.OnDeviceRemoved(device);
                    ShowSettingsPanel();
                    break;
                case DeviceSelectorEvents.EventType.Settings_OnUpdateOptions:
                    SelectedDevice?.RefreshSettingsPanel();
                    break;
            }
        }

        private void tabControlExtraDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSettingsPanel();
            // The registration window is told of the new tab only while it is open.
            if (SelectedDevice != null && deviceRegistrationForm != null && !deviceRegistrationForm.IsDisposed)
                deviceRegistrationForm.OnDeviceSelected(SelectedDevice);
        }

        private void toolStripMenuItemDevice_Click(object sender, EventArgs e)
        {
            // Tabs and menu items are added and removed together in HandleSelectorEvent, so a
            // device item clicked here has its tab.
            tabControlExtraDevices.SelectedTab = tabControlExtraDevices.TabPages.Cast<TabPage>().First(x => x.Tag == ((ToolStripItem)sender).Tag);
        }

        /// <summary>
        /// The selected device's settings panel fills panelSettings; the object menu offers its utilities.
        /// </summary>
        private void ShowSettingsPanel()
        {
            // Every device panel is torn down first, so only the selected device's panel is ever
            // alive.
            foreach (TabPage page in tabControlExtraDevices.TabPages)
                (page.Tag as Device)?.DestroySettingsPanel();
            panelSettings.Controls.Clear();
            toolStripMenuItemObjectName.Text = SelectedDevice?.ToString() ?? "-";
            // Device items (Tag is a Device) stay, utility items (Tag is a UtilityType) are
            // rebuilt. Each is inserted at index 1, so the order reverses: utilities [A, B, C] end
            // up after item 0 as C, B, A.
            foreach (ToolStripItem item in toolStripDropDownButtonObject.DropDownItems.Cast<ToolStripItem>().Where(x => x.Tag is Device.UtilityType).ToArray())
                toolStripDropDownButtonObject.DropDownItems.Remove(item);
            foreach (Device.UtilityType type in SelectedDevice?.UtilityTypes ?? new Device.UtilityType[0])
                toolStripDropDownButtonObject.DropDownItems.Insert(1, new ToolStripMenuItem(Lang.tr(type.ToString()), null, toolStripMenuItemUtility_Click) { Tag = type });
            // The panel is built only for a device the settings already hold, that is after its
            // AddDeviceToSettings has been handled.
            if (SelectedDevice != null && settings.Devices.ContainsKey(SelectedDevice))
                SelectedDevice.CreateSettingsPanel(panelSettings);
        }

        /// <summary>
        /// Settings changed here wait in a task for Apply to write them to the device (a newer
        /// change replaces the waiting one). Device data put at Viwer_CANAnalyzer is a log for
        /// the CAN analyzer.
        /// </summary>
        private void Device_OnUpdateData(Device device, Device.DataType dataType, Device.DataLocation dataLocation, object value, bool remove)
        {
            // Removal notices are ignored in both branches. Only local settings data is turned
            // into a task whose target is the device.
            if (dataType == Device.DataType.Data_Settings && dataLocation == Device.DataLocation.Local && !remove)
                device.AddTask(dataType, DeviceTask.Type.Set, DeviceTask.Trigger.AtApply, 0, "Settings", null, value, Device.DataLocation.Device, null, 10000, true);
            // This notice may come off the UI thread, so the analyzer window is opened through
            // BeginInvoke.
            if (dataLocation == Device.DataLocation.Viwer_CANAnalyzer && !remove)
                BeginInvoke((Action)(() => ShowInCANAnalyzer($"{device} {dataType}", value)));
        }

        private void ShowInCANAnalyzer(string description, object log)
        {
            // One analyzer window is reused; a new one is made only when none exists or the user
            // has closed it.
            if (canAnalyzer == null || canAnalyzer.IsDisposed)
                canAnalyzer = new CANAnalyzer();
            canAnalyzer.Show();
            // Logs of other types, and null from the menu item, only show the window without
            // loading data.
            if (log is string[])
                canAnalyzer.LoadData(description, (string[])log);
            else if (log is LoggerStorage)
                canAnalyzer.LoadData(description, (LoggerStorage)log);
            else if (log is byte[])
                canAnalyzer.LoadData(description, (byte[])log);
        }

        private void toolStripMenuItemCANAnalyzer_Click(object sender, EventArgs e)
        {
            ShowInCANAnalyzer(null, null);
        }

        /// <summary>A utility of the selected device, such as its licensing window, runs for this window.</summary>
        private void toolStripMenuItemUtility_Click(object sender, EventArgs e)
        {
            object outData;
            // Any data the utility returns in outData is ignored here.
            SelectedDevice?.ExecuteUtility((Device.UtilityType)((ToolStripItem)sender).Tag, this, out outData);
        }

        private void linkLabelService_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (SelectedDevice == null)
                return;
            // A new service window, owned by this form, is opened on each click for the device
            // selected at that moment.
            formService = new DeviceService(SelectedDevice);
            formService.Show(this);
        }

        #endregion
        #region Apply and task progress

        private void buttonApplyAll_Click(object sender, EventArgs e)
        {
            // Setting the flag only requests the apply; the devices are written in
            // Settings_OnApplySettings.
            buttonApplyPressed = true;
            settings.RequestApplySettings();
        }

        /// <summary>
        /// The changed parameters reach the devices: their tasks waiting for Apply run.
        /// </summary>
        private void Settings_OnApplySettings(Settings sender)
        {
            // Runs the AtApply settings tasks queued by Device_OnUpdateData on each device the
            // settings hold.
            foreach (Device device in sender.Devices.Keys)
                device.ProcessTaskTrigger(DeviceTask.Trigger.AtApply, Device.DataType.Data_Settings, false);
            buttonApplyPressed = false;
        }

        /// <summary>
        /// The last progress report, shared between provider threads and the UI timer under
        /// taskProgressLocker. Only the latest report is shown: reports at 10, 20 and 30 between
        /// two ticks show only 30.
        /// </summary>
        private object taskProgressLocker = new object();
        private DeviceTask progressTask;
        private int progressPercents;
        private string progressMessage;
        private bool progressError;

        /// <summary>
        /// Raised on the provider's thread: the last report is kept for timerTaskProgress.
        /// </summary>
        private void Provider_OnChangeTaskProgress(DeviceTask task, int progress, string message, bool error)
        {
            // Each progress report from a remote unit restarts the countdown, so the provider is
            // closed after ten minutes (600000 ms) without one, but only while the flag set on
            // connection holds.
            if (task.Device.Provider == webProvider && timerWebProviderAutoDisconnectStartedByProvider)
                timerWebProviderAutoDisconnect.Start();
            lock (taskProgressLocker)
            {
                progressTask = task;
                progressPercents = progress;
                progressMessage = message;
                progressError = error;
            }
            // timerTaskProgress is a Forms timer, so it is started on the UI thread through
            // BeginInvoke.
            BeginInvoke((Action)(() => timerTaskProgress.Start()));
        }

        private void timerTaskProgress_Tick(object sender, EventArgs e)
        {
            lock (taskProgressLocker)
            {
                // Null before any report and after a task ends, until the next report arrives.
                if (progressTask == null)
                    return;
                statusStripTask.Visible = true;
                // Keeps the value between 0 and 100: -30 shows 30, 150 shows 100. Completion below
                // checks the raw value, so -100 is not treated as done.
                toolStripProgressBarTask.Value = Math.Min(100, Math.Abs(progressPercents));
                // An error shows "Description: message"; otherwise the message, or the task
                // description when the message is null.
                toolStripStatusLabelTask.Text = progressError ? $"{progressTask.Description}: {progressMessage}" : progressMessage ?? progressTask.Description;
                toolStripStatusLabelDeviceOnlineInfo.Text = progressTask.Device.ToString();
                // A finished or failed task clears the report and starts the hide timer. A report
                // still in progress stops the hide timer, so the strip stays visible while tasks
                // follow one another.
                if (progressError || progressPercents >= 100)
                {
                    progressTask = null;
                    timerTaskProgress.Stop();
                    timerHideTaskProgress.Start();
                }
                else
                    timerHideTaskProgress.Stop();
            }
        }

        private void timerHideTaskProgress_Tick(object sender, EventArgs e)
        {
            // Stopped at once, so the hide happens a single time for each start.
            timerHideTaskProgress.Stop();
            statusStripTask.Visible = false;
        }

        private void toolStripMenuItemCancelTask_Click(object sender, EventArgs e)
        {
            lock (taskProgressLocker)
            {
                // Cancels only the task of the latest report; after completion progressTask is
                // null and nothing happens.
                progressTask?.SetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess, true);
            }
        }

        #endregion
        #region Account settings and registration

        private void toolStripButtonProviderSettings_Click(object sender, EventArgs e)
        {
            // A new dialog on each click. OperationRequest is read below whether or not Save was
            // pressed.
            formAccountSettings = new AccountSettings();
            // Only Save stores the values: closed otherwise, a reset or a refused ID stays as it is.
            if (formAccountSettings.ShowDialog(this) == DialogResult.OK)
            {
                Properties.Settings.Default.Login = formAccountSettings.Login;
                Properties.Settings.Default.Password = formAccountSettings.Password;
                Properties.Settings.Default.ID = formAccountSettings.ID;
                Properties.Settings.Default.AutoConnect = formAccountSettings.AutoConnect;
                Properties.Settings.Default.ListenOnly = formAccountSettings.ListenOnly;
                Properties.Settings.Default.NoAutoDisconnect = formAccountSettings.NoAutoDisconnect;
                Properties.Settings.Default.Save();
            }

            // Uses the saved values, which may be the ones just stored above.
            if (formAccountSettings.OperationRequest == AccountSettings.RequestType.MassOperations)
                new MassOperations(Properties.Settings.Default.RemoteServerAddress, Properties.Settings.Default.RemoteServerPort, Properties.Settings.Default.Login,
                    Properties.Settings.Default.Password, Properties.Settings.Default.ID).Show(this);
            if (formAccountSettings.OperationRequest == AccountSettings.RequestType.DeviceRegistration)
            {
                // One registration window is reused while it exists and is not disposed, and it is
                // told at once which device is selected.
                if (deviceRegistrationForm == null || deviceRegistrationForm.IsDisposed)
                    deviceRegistrationForm = new DeviceRegistration();
                deviceRegistrationForm.Show(this);
                if (SelectedDevice != null)
                    deviceRegistrationForm.OnDeviceSelected(SelectedDevice);
            }
        }

        #endregion
    }

    public interface IUtils
    {
    }

    public class GlobalMouseHandler
    {
    }
}
