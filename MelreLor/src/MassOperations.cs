/*
 * Shows a window for batch updating units. Rows come either from a list of JSON files copied to
 * the clipboard or from units the remote-device provider reports, and each row has a progress bar
 * and two check boxes that choose a firmware update and a settings update. Provider and unit
 * events arrive through handlers that pass their work to the window's thread with Invoke; each
 * handler then fills the row whose Tag holds the unit's id. The devices map is the shared state: a
 * null value is a row with no connected unit yet, so every loop over it skips nulls. The start
 * button runs one task per unit and turns on a one-second timer, which keeps queueing checked
 * updates until no unit is executing or queued and then reports completion; a finished or failed
 * task unchecks its box, which takes the unit out of that count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;

namespace MelreLor
{
    public partial class MassOperations : Form
    {
        /// <summary>
        /// Maps each open provider to the login it was created with. The Stopped handling removes
        /// entries, so the close handler in the constructor walks a copy of the keys.
        /// </summary>
        private Dictionary<DeviceProvider, string> providers = new Dictionary<DeviceProvider, string>();
        /// <summary>
        /// Maps a row id to its unit. A null value marks a row that was added from a file before
        /// any unit with that id arrived, and AddItem uses the key to refuse a second row for the
        /// same id.
        /// </summary>
        private Dictionary<string, Device> devices = new Dictionary<string, Device>();

        /// <summary>
        /// These hold the connection parameters as passed in; the provider built in the constructor
        /// gets the same values.
        /// </summary>
        public string Address { get; private set; }
        public int Port { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        public string ID { get; private set; }

        public MassOperations(string address, int port, string login, string password, string id)
        {
            InitializeComponent();

            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The title takes the product version and the file version from this assembly's
            // version resource.
            Text = "Пакетная прошивка v" + fileVersionInfo.ProductVersion + " / " + "Configurator v" + fileVersionInfo.FileVersion;

            Address = address;
            Port = port;
            Login = login;
            Password = password;
            ID = id;

            // The account's remote units, through the remote-device server. The provider is opened
            // once the window can take its events; with the window, it is let go as when it stops,
            // and closed.
            var provider = new WebDeviceProvider(address, port, login, password, id);
            provider.OnChangeProviderState += Provider_OnChangeProviderState;
            provider.OnDeviceArrival += Provider_OnDeviceArrival;
            provider.OnDeviceRemoved += Provider_OnDeviceRemoved;
            provider.OnChangeTaskProgress += Provider_OnChangeTaskProgress;
            providers.Add(provider, login);
            Load += (s, e) => provider.OpenProvider();
            FormClosed += (s, e) =>
            {
                // ToArray copies the keys first, because the Stopped handling below removes the
                // provider from the map while the loop is still walking it.
                foreach (var item in providers.Keys.ToArray())
                {
                    // Running the Stopped handling by hand unhooks this window's four handlers and
                    // closes the provider's open units before CloseProvider is called.
                    Provider_OnChangeProviderState(item, DeviceProvider.ProviderState.Stopped, 0, null);
                    item.CloseProvider();
                }
            };
        }

        /// <summary>
        /// Closing is refused while any unit is still in Execution mode. In this window the start
        /// button puts units into that mode, and an execution task that reaches 100% or drops below
        /// 0 takes them out of it.
        /// </summary>
        private void MassOperations_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Check for active tasks
            foreach (var item in devices.Values)
                if (item != null && item.ActiveMode == DeviceTask.Mode.Execution)
                {
                    MessageBox.Show(this, "Есть прошивающиеся устройства.\nСначала дождитесь окончания процесса.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }
        }

        /// <summary>
        /// Adds a placeholder row for each file path on the clipboard. The row's key is the last
        /// property name found anywhere in the file's JSON, so for {"a":{"b":1}} the key is "b". A
        /// file that cannot be opened, fails to parse partway through, or has no property name is
        /// skipped entirely.
        /// </summary>
        private void buttonAddObjects_Click(object sender, EventArgs e)
        {
            var files = GetObjectsFromClipboard();
            if (files == null)
                return;

            foreach (var file in files)
            {
                string key = null;
                try
                {
                    using (var reader = new JsonTextReader(new StreamReader(file)))
                    {
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.PropertyName)
                                key = (string)reader.Value;
                        }
                    }
                }
                catch
                {
                    continue;
                }

                if (string.IsNullOrEmpty(key))
                    continue;

                // The name is null and the modification is 0, so the row shows the key as its name
                // until a unit with this id arrives.
                AddItem(key, null, 0);
            }
        }

        /// <summary>
        /// Returns the paths held on the clipboard in the file drop format, or null when the
        /// clipboard holds none.
        /// </summary>
        private string[] GetObjectsFromClipboard()
        {
            IDataObject data = null;
            // The clipboard is read through Invoke so the call runs on the window's thread,
            // because the clipboard API needs a single-threaded apartment thread.
            this.Invoke(new MethodInvoker(delegate ()
            {
                data = Clipboard.GetDataObject();
            }
            ));

            var format = DataFormats.GetFormat("FileDrop");

            if ((data == null) || (!data.GetDataPresent(format.Name)))
                return null;

            object raw = data.GetData(format.Name);
            if (raw == null)
                return null;

            // Data in the file drop format is a string array of paths.
            return (string[])raw;
        }

        /// <summary>
        /// Creates one row and sets the key as the Tag of the item, every sub-item and every
        /// embedded control; the lookup helpers later find them by that Tag. The progress bar is
        /// embedded in column 2 and the check boxes in columns 4 and 5. If the key already has a
        /// row, nothing happens.
        /// </summary>
        private void AddItem(string key, string name, int modification)
        {
            if (devices.ContainsKey(key))
                return;

            var item = new ListViewItem();
            listViewNFObjects.Items.Add(item);
            item.UseItemStyleForSubItems = false;

            // A blank or missing name falls back to the key.
            item.Text = string.IsNullOrWhiteSpace(name) ? key : name;
            item.Tag = key;
            // The number is shown as the Device.Modification member it casts to, or as the bare
            // number when no member has that value.
            item.SubItems.Add((Device.Modification)modification + " Id:" + key).Tag = key;

            var progressBar = new ProgressBar();
            listViewNFObjects.AddEmbeddedControl(progressBar, 2, item.Index);
            progressBar.Tag = key;

            item.SubItems.Add("").Tag = key;

            var checkbox = new CheckBox();
            // The firmware box starts checked and the settings box unchecked, so a run updates
            // firmware unless the user clears the box.
            checkbox.Checked = true;
            listViewNFObjects.AddEmbeddedControl(checkbox, 4, item.Index);
            checkbox.Tag = key;
            checkbox.Margin = new Padding(0);
            checkbox.TextAlign = ContentAlignment.MiddleCenter;
            item.SubItems.Add("Обновление прошивки").Tag = key;

            checkbox = new CheckBox();
            listViewNFObjects.AddEmbeddedControl(checkbox, 5, item.Index);
            checkbox.Tag = key;
            item.SubItems.Add("Обновление настроек").Tag = key;

            // The null value marks a row with no unit yet; Provider_OnDeviceArrival replaces it.
            devices.Add(key, null);
        }

        /// <summary>
        /// Writes the info column of the row with this key; a key with no row is ignored.
        /// </summary>
        private void UpdateItemInfo(string key, string text)
        {
            var item = listViewNFObjects.Items.Cast<ListViewItem>().Where(q => (string)q.Tag == key).FirstOrDefault();
            if (item == null)
                return;

            item.SubItems[1].Text = text;
        }

        /// <summary>
        /// Sets the state text in sub-item 3 and moves the row's progress bar, which is found among
        /// the list's child controls by its Tag rather than by row index. The value must stay
        /// within the bar's range, by default 0 to 100, or ProgressBar throws.
        /// </summary>
        private void UpdateItemState(string key, string text, int progress)
        {
            var item = listViewNFObjects.Items.Cast<ListViewItem>().Where(q => (string)q.Tag == key).FirstOrDefault();
            if (item == null)
                return;

            item.SubItems[3].Text = text;

            var progressBar = listViewNFObjects.Controls.OfType<ProgressBar>().Where(q => (string)q.Tag == key).FirstOrDefault();
            if (progressBar != null)
                progressBar.Value = progress;
        }

        private CheckBox GetUpdateFWCheckBox(string key)
        {
            var item = listViewNFObjects.Items.Cast<ListViewItem>().Where(q => (string)q.Tag == key).FirstOrDefault();
            if (item == null)
                return null;

            // Returns the first check box among the controls embedded at column 4 of this row,
            // which is the firmware box added by AddItem.
            var check = listViewNFObjects.GetEmbeddedControls(4, item.Index).Where(q => q is CheckBox).FirstOrDefault();
            if (check != null)
                return (CheckBox)check;

            return null;
        }

        private void SetUpdateFWTooltip(string key, string text)
        {
            var check = GetUpdateFWCheckBox(key);
            if (check != null)
                toolTipObjects.SetToolTip(check, text);
        }

        /// <summary>
        /// Uses the same lookup as the firmware box, at column 5.
        /// </summary>
        private CheckBox GetUpdateSettingsCheckBox(string key)
        {
            var item = listViewNFObjects.Items.Cast<ListViewItem>().Where(q => (string)q.Tag == key).FirstOrDefault();
            if (item == null)
                return null;

            var check = listViewNFObjects.GetEmbeddedControls(5, item.Index).Where(q => q is CheckBox).FirstOrDefault();
            if (check != null)
                return (CheckBox)check;

            return null;
        }

        private void SetUpdateSettingsTooltip(string key, string text)
        {
            var check = GetUpdateSettingsCheckBox(key);
            if (check != null)
                toolTipObjects.SetToolTip(check, text);
        }

        /// <summary>
        /// Only the Stopped state is acted on. The window unhooks its four handlers from that
        /// provider, removes it from providers, and asks it to close every listed unit it reports
        /// as opened.
        /// </summary>
        private void Provider_OnChangeProviderState(DeviceProvider provider, DeviceProvider.ProviderState state, int progress, string message)
        {
            // Provider events may be raised on the provider's own thread. Invoke runs the body on
            // the window's thread and waits for it to finish, so the maps and controls are changed
            // only on that thread.
            Invoke((MethodInvoker)delegate ()
            {
                switch (state)
                {
                    case DeviceProvider.ProviderState.Stopped:
                        provider.OnChangeProviderState -= Provider_OnChangeProviderState;
                        provider.OnDeviceArrival -= Provider_OnDeviceArrival;
                        provider.OnDeviceRemoved -= Provider_OnDeviceRemoved;
                        provider.OnChangeTaskProgress -= Provider_OnChangeTaskProgress;
                        providers.Remove(provider);

                        foreach (var item in devices.Values)
                        {
                            if (item != null && provider.IsDeviceOpened(item))
                                provider.CloseDevice(item);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Hooks the unit's events and creates its row if none exists; a row added from a file
        /// keeps the key as its name. The unit then replaces any placeholder in devices. Next the
        /// boxes its data allows are enabled, the info column is filled from firmware data when
        /// present, and the state is reset to "0%" with an empty bar.
        /// </summary>
        private void Provider_OnDeviceArrival(Device device)
        {
            Invoke((MethodInvoker)delegate ()
            {
                device.OnAddTask += Device_OnAddTask;
                device.OnUpdateData += Device_OnUpdateData;

                // Add in devices or update existing
                if (!devices.ContainsKey(device.id))
                    AddItem(device.id, device.Name, (int)device.modification);
                devices[device.id] = device;

                AddOperationTask(device);
                // Calling the data handler directly puts the firmware value in the info column
                // without waiting for a data change event.
                if (device.Data.TryGetValue(Device.DataType.Firmware, out var firmware))
                    Device_OnUpdateData(device, Device.DataType.Firmware, Device.DataLocation.Device, firmware, false);

                UpdateItemState(device.id, string.Format("{0}%", 0), 0);
            });
        }

        /// <summary>
        /// Each new task's data changes go to the same info handler as the unit's own. The box that
        /// matches the task's data type is checked and disabled; ClearCheckboxTask releases it when
        /// an execution task ends.
        /// </summary>
        private void Device_OnAddTask(DeviceTask task)
        {
            task.OnUpdateData += Device_OnUpdateData;
            Invoke(new MethodInvoker(delegate ()
            {
                SetCheckboxTask(task);
            }));
        }

        /// <summary>
        /// Only name, firmware and state changes reach the screen, all in the info column. Firmware
        /// is shown as "State=&lt;status&gt; Firmware=&lt;value&gt;", so a value "2.10" with status
        /// "Ready" becomes "State=Ready Firmware=2.10". Name and firmware values are cast to
        /// string, so they must arrive as strings.
        /// </summary>
        private void Device_OnUpdateData(Device device, Device.DataType dataType, Device.DataLocation dataLocation, object value, bool remove)
        {
            Invoke((MethodInvoker)delegate ()
            {
                switch (dataType)
                {
                    case Device.DataType.UID:
                        break;
                    case Device.DataType.Name:
                        UpdateItemInfo(device.id, (string)value);
                        break;
                    case Device.DataType.Battery:
                        break;
                    case Device.DataType.Firmware:
                        UpdateItemInfo(device.id, string.Format("State={0} Firmware={1}", device.Status, (string)value));
                        break;
                    case Device.DataType.State:
                        UpdateItemInfo(device.id, device.Status);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// The row and its devices entry stay in place and the state shows a fixed message with an
        /// empty bar. A unit that returns with the same id reuses the row.
        /// </summary>
        private void Provider_OnDeviceRemoved(Device device)
        {
            Invoke((MethodInvoker)delegate ()
            {
                device.OnAddTask -= Device_OnAddTask;
                device.OnUpdateData -= Device_OnUpdateData;

                UpdateItemState(device.id, "Пропал", 0);
            });
        }

        /// <summary>
        /// For execution tasks, 100 means done and a negative value means failure, with the
        /// magnitude as the progress: -37 shows "error 37%" with the bar at 37. Both ends uncheck
        /// and release the task's box, return the unit to Query mode and close it, so closing the
        /// window and the next start are allowed again. Other tasks matter only when they report an
        /// error with negative progress: the unit is closed, and only -2 is shown, as "error 2%".
        /// </summary>
        private void Provider_OnChangeTaskProgress(DeviceTask task, int progress, string message, bool error)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (task.mode == DeviceTask.Mode.Execution)
                {
                    if (progress == 100)
                    {
                        ClearCheckboxTask(task.device, task.dataType);
                        task.device.ActiveMode = DeviceTask.Mode.Query;
                        UpdateItemState(task.device.id, string.Format("{0}%", progress), progress);
                        task.device.DeviceProvider.CloseDevice(task.device);
                    }
                    else if (progress < 0)
                    {
                        ClearCheckboxTask(task.device, task.dataType);
                        task.device.ActiveMode = DeviceTask.Mode.Query;
                        UpdateItemState(task.device.id, string.Format("error {0}%", -progress), -progress);
                        task.device.DeviceProvider.CloseDevice(task.device);
                    }
                    else
                    {
                        UpdateItemState(task.device.id, message, progress);
                    }
                }
                else if (error)
                    if (progress < 0)
                    {
                        if (progress == -2)
                            UpdateItemState(task.device.id, string.Format("error {0}%", -progress), -progress);
                        task.device.DeviceProvider.CloseDevice(task.device);
                    }
            });
        }

        /// <summary>
        /// When the unit has bootloader data, the firmware box is enabled with a tooltip listing
        /// the bootloader value and, if present, the firmware value. When it has settings data, the
        /// settings box is enabled with the settings type as its tooltip; that data must cast to
        /// Device.SettingsType. A box is left as it is when its data is missing.
        /// </summary>
        private void AddOperationTask(Device device)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (device.Data.TryGetValue(Device.DataType.Bootloader, out var bootloaderObj))
                {
                    var checkbox = GetUpdateFWCheckBox(device.id);
                    if (checkbox != null)
                    {
                        var tooltip = "Загрузчик :" + (string)bootloaderObj;

                        if (device.Data.TryGetValue(Device.DataType.Firmware, out var firmwareObj))
                            tooltip += ", Прошивка :" + (string)firmwareObj;

                        SetUpdateFWTooltip(device.id, tooltip);
                        checkbox.Enabled = true;
                    }
                }

                if (device.Data.TryGetValue(Device.DataType.Settings, out var settingsObj))
                {
                    var checkbox = GetUpdateSettingsCheckBox(device.id);
                    if (checkbox != null)
                    {
                        var tooltip = "Тип настроек :" + (Device.SettingsType)settingsObj;

                        SetUpdateSettingsTooltip(device.id, tooltip);
                        checkbox.Enabled = true;
                    }
                }
            });
        }

        /// <summary>
        /// Starting is refused while any unit is still executing. Otherwise each connected unit
        /// starts at most one task. With the firmware box checked, it runs BootloaderUpdate if the
        /// unit has it, else FirmwareUpdate; only if neither applies does it run SettingsUpdate,
        /// and only if that box is checked.
        /// </summary>
        private void buttonStartExecution_Click(object sender, EventArgs e)
        {
            foreach (var item in devices.Values)
                if (item != null && item.ActiveMode == DeviceTask.Mode.Execution)
                {
                    MessageBox.Show("Не все устройства завершили прошивку!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

            foreach (var item in devices.Values)
            {
                if (item == null)
                    continue;

                var updateFwDeviceCheckbox = GetUpdateFWCheckBox(item.id);

                if (updateFwDeviceCheckbox != null)
                    if (updateFwDeviceCheckbox.Checked && (item.Tasks.Keys.Contains("BootloaderUpdate") || item.Tasks.Keys.Contains("FirmwareUpdate")))
                    {
                        if (item.Tasks.Keys.Contains("BootloaderUpdate")) item.Tasks["BootloaderUpdate"].Execute();
                        else if (item.Tasks.Keys.Contains("FirmwareUpdate")) item.Tasks["FirmwareUpdate"].Execute();
                        item.ActiveMode = DeviceTask.Mode.Execution;
                        // The continue limits a unit to one running task. A checked settings
                        // update is left to the timer, which queues it once the firmware box has
                        // been cleared.
                        continue;
                    }

                var updateSettingsDeviceCheckbox = GetUpdateSettingsCheckBox(item.id);

                if (updateSettingsDeviceCheckbox != null)
                    if (updateSettingsDeviceCheckbox.Checked && item.Tasks.Keys.Contains("SettingsUpdate"))
                    {
                        item.Tasks["SettingsUpdate"].Execute();
                        item.ActiveMode = DeviceTask.Mode.Execution;
                        continue;
                    }
            }

            // The timer ticks every second until timerCheckTasks_Tick finds nothing pending.
            timerCheckTasks.Enabled = true;
        }

        /// <summary>
        /// This runs on the window's thread through Device_OnAddTask. A task whose data type has no
        /// box changes nothing.
        /// </summary>
        private void SetCheckboxTask(DeviceTask task)
        {
            var checkbox = GetCheckboxByDataType(task.device.id, task.dataType);

            if (checkbox != null)
            {
                checkbox.Checked = true;
                checkbox.Enabled = false;
            }
        }

        /// <summary>
        /// When this is already running on the window's thread, as it does from
        /// Provider_OnChangeTaskProgress, Invoke simply runs the body in place.
        /// </summary>
        private void ClearCheckboxTask(Device device, Device.DataType dataType)
        {
            Invoke((MethodInvoker)delegate ()
            {
                var checkbox = GetCheckboxByDataType(device.id, dataType);

                if (checkbox != null)
                {
                    checkbox.Checked = false;
                    checkbox.Enabled = true;
                }
            });
        }

        /// <summary>
        /// Only the Firmware and Settings data types have a box. Any other type returns null, which
        /// callers treat as nothing to change.
        /// </summary>
        private CheckBox GetCheckboxByDataType(string key, Device.DataType dataType)
        {
            switch (dataType)
            {
                case Device.DataType.Firmware: return GetUpdateFWCheckBox(key);
                case Device.DataType.Settings: return GetUpdateSettingsCheckBox(key);
            }

            return null;
        }

        /// <summary>
        /// A unit is pending for firmware while its firmware box is checked and the unit is either
        /// executing or has QueueTask return true for an update task. Settings are checked the same
        /// way, but only for units not already pending on firmware. A checked box is disabled on
        /// the first tick that sees it. Because queueing happens inside the test, every tick tries
        /// again to queue for checked, idle units.
        /// </summary>
        private void timerCheckTasks_Tick(object sender, EventArgs e)
        {
            var noUpdateFW = true;
            var noUpdateSettings = true;

            foreach (var device in devices.Values)
            {
                if (device == null)
                    continue;

                var updateFwDeviceCheckbox = GetUpdateFWCheckBox(device.id);

                if (updateFwDeviceCheckbox != null)
                    if (updateFwDeviceCheckbox.Checked)
                    {
                        if (updateFwDeviceCheckbox.Enabled)
                            updateFwDeviceCheckbox.Enabled = false;

                        // The order of the short-circuit matters: an executing unit queues
                        // nothing, and FirmwareUpdate is queued only when there is no
                        // BootloaderUpdate task or QueueTask refused it.
                        if ((device.ActiveMode == DeviceTask.Mode.Execution)
                            || (device.Tasks.Keys.Contains("BootloaderUpdate") && device.Tasks["BootloaderUpdate"].device.DeviceProvider.QueueTask(device.Tasks["BootloaderUpdate"]))
                            || (device.Tasks.Keys.Contains("FirmwareUpdate") && device.Tasks["FirmwareUpdate"].device.DeviceProvider.QueueTask(device.Tasks["FirmwareUpdate"])))
                        {
                            noUpdateFW = false;
                            continue;
                        }
                    }

                var updateSettingsDeviceCheckbox = GetUpdateSettingsCheckBox(device.id);

                if (updateSettingsDeviceCheckbox != null)
                    if (updateSettingsDeviceCheckbox.Checked)
                    {
                        if (updateSettingsDeviceCheckbox.Enabled)
                            updateSettingsDeviceCheckbox.Enabled = false;

                        if ((device.ActiveMode == DeviceTask.Mode.Execution) || (device.Tasks.Keys.Contains("SettingsUpdate") && device.Tasks["SettingsUpdate"].device.DeviceProvider.QueueTask(device.Tasks["SettingsUpdate"])))
                        {
                            noUpdateSettings = false;
                            continue;
                        }
                    }
            }

            // When no unit is pending, the timer stops, the window's thread sleeps for two
            // seconds, and then the message is shown. With no connected units, the first tick
            // after starting already shows it.
            if ((noUpdateFW) && (noUpdateSettings))
            {
                timerCheckTasks.Enabled = false;
                Thread.Sleep(2000);
                MessageBox.Show("Все устройства завершили прошивку.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
