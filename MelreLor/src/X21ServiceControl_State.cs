/*
 * Shows a unit's state in two list views, a short list on one tab and a full list on another, and
 * offers service actions such as log export, CAN log saving, reboot, a test call, default
 * settings, a GSM modem test and a GPS reset. On Load, when the device has an exchange, the
 * control subscribes to the device's data updates and the provider's repeat-task events, reads the
 * active status and starts a one-second timer. While the control is visible, each tick re-reads
 * every runtime data type whose last update is missing or older than the device's refresh time.
 * Update events rewrite matching rows through Invoke and then record their timestamps under a lock
 * that the timer also takes. Rows are keyed by a name plus 'e' for an external source or 'i' for
 * any other, both in update handling and in LoadStates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelreLor.Panels;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using TradeWright.UI.Forms;
using wyDay.Controls;

namespace MelreLor
{
  public partial class X21ServiceControl_State : UserControl
  { 
    protected X21Device device;
    protected ListView listViewState;
    protected StateInfo states;
    protected ListView listViewFullState;
    protected StateInfo fullStates;
    protected Panel PanelState
    {
      get { return panelState; }
    }
    protected TabControlExtra TabControlExtraDevices
    {
      get { return tabControlExtraDevices; }
    }
    protected GroupBox GroupBoxModuleControl
    {
      get { return groupBoxModuleControl; }
    }
    protected TabControl TabControlModuleControl
    {
      get { return tabControlModuleControl; }
    }
    DeviceTask requestStatusTask;
    protected Stopwatch stopwatchSessionTime;
    X21Diagnostic x21Diagnostic;
    /// <summary>
    /// The data types the timer polls. Each one is re-read when its entry in lastDataTypeTimestamp
    /// is absent or older than device.RefreshTime for that type.
    /// </summary>
    Device.DataType[] runtimeDataTypes;
    /// <summary>
    /// Time of the latest update per data type. Device_OnUpdateData writes it and the timer reads
    /// it, both while locking this dictionary itself.
    /// </summary>
    Dictionary<Device.DataType, DateTime> lastDataTypeTimestamp;
    SortedDictionary<byte, byte[]> controlData;
    object controlDataLocker;
    /// <summary>
    /// Status selector that GetControlData passes to CreateStatusRequest. It starts as
    /// ControlRecording, and OnLoad replaces it with the status the unit reports as active.
    /// </summary>
    byte activeStatus;
    /// <summary>
    /// The '|'-split tag entries for BitViewerConverter, kept across calls.
    /// </summary>
    List<string> bitViewerKeys;
    /// <summary>
    /// Output slots for BitViewerConverter, one per key and rebuilt on each call.
    /// </summary>
    List<string> bitViewerData;

    public X21ServiceControl_State(X21Device device)
    {
      InitializeComponent();
      this.device = device;

      listViewState = new ListView();
      ListView.ColumnHeaderCollection cols = listViewState.Columns;
      cols.Add(new ColumnHeader { Text = "Параметр", Width = 200 });
      cols.Add(new ColumnHeader { Text = "Значение", Width = 120 });

      // Layout stays suspended while the list view is added and the scrollbars are set, so the
      // panel lays out once at ResumeLayout.
      panelState.SuspendLayout();
      panelState.VerticalScroll.Visible = true;
      panelState.VerticalScroll.Enabled = true;
      panelState.HorizontalScroll.Visible = true;
      panelState.HorizontalScroll.Enabled = true;
      listViewState.Dock = DockStyle.Top;
      listViewState.View = View.Details;
      listViewState.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      panelState.Controls.Add(listViewState);
      panelState.ResumeLayout();
      DoubleBuffered = true;

      tabPageState.Text = "Состояние";

      // The full-state list fills its tab page directly, with no scroll panel, and has the same
      // two columns as the short list.
      listViewFullState = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.Nonclickable };
      listViewFullState.Columns.Add(new ColumnHeader { Text = "Параметр", Width = 200 });
      listViewFullState.Columns.Add(new ColumnHeader { Text = "Значение", Width = 120 });
      tabPageFullState.Controls.Add(listViewFullState);

      // The first column is sized to the widest expected label plus 8 px; text measuring 92 px
      // gives 100. ConfigurePagesUI fits it to the names loaded.
      double maxWidth;
      using (Graphics graphics = listViewState.CreateGraphics())
        maxWidth = Utils.MeasureDisplayStringWidth(graphics, "Версия ПО FW:", listViewState.Font);
      listViewState.Columns[0].Width = (int)(maxWidth + 8);
      // Only the short list is wired to ListViewState_DrawSubItem.
      listViewState.DrawSubItem += new DrawListViewSubItemEventHandler(ListViewState_DrawSubItem);

      // The elapsed time of this stopwatch is added to each runtime Clock value shown in the short
      // list.
      stopwatchSessionTime = new Stopwatch();


      runtimeDataTypes = new Device.DataType[] { 
        Device.DataType.SoftwareVersion, Device.DataType.PowerSupplyVoltage, Device.DataType.BackupBatteryCharge, 
        Device.DataType.PartLifeStatus, Device.DataType.ScanCounters, Device.DataType.InterfaceStatus
      };

      lastDataTypeTimestamp = new Dictionary<Device.DataType, DateTime>();
      controlDataLocker = new object();
      controlData = new SortedDictionary<byte, byte[]>();
      activeStatus = (byte)Status.StatusType.ControlRecording;
      bitViewerKeys = new List<string>();
      bitViewerData = new List<string>();

      // Both state tabs start detached from the tab control; ConfigurePagesUI puts them back.
      TabControlExtraDevices.TabPages.Remove(tabPageState);
      TabControlExtraDevices.TabPages.Remove(tabPageFullState);
    }

    /// <summary>
    /// Paints a cell on white over a rectangle widened by one pixel above and one below, then draws
    /// the text in the subitem's own colour, so the red marks set by the update code still show.
    /// </summary>
    protected virtual void ListViewState_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
      Rectangle rect = new Rectangle(e.SubItem.Bounds.X, e.SubItem.Bounds.Y - 1, e.SubItem.Bounds.Width, e.SubItem.Bounds.Height + 2);
      e.Graphics.FillRectangle(Brushes.White, rect);
      e.Graphics.DrawString(e.SubItem.Text, e.SubItem.Font, new SolidBrush(e.SubItem.ForeColor), rect);
    }

    /// <summary>
    /// OnLoad subscribes and reads the active status before ConfigurePagesUI runs.
    /// </summary>
    void X21ServiceControl_State_Load(object sender, EventArgs e)
    {
      // A unit reached otherwise than through its exchange (a remote unit) is not served here.
      Enabled = device.Exchange != null;
      if (!Enabled)
        return;
      OnLoad();
      ConfigurePagesUI();
    }

    /// <summary>
    /// Dispose removes both handlers added here, so an override that adds handlers must pair them
    /// the same way. GetStatus is called synchronously, on the thread raising Load.
    /// </summary>
    protected virtual void OnLoad()
    {
      device.OnUpdateData += Device_OnUpdateData;
      device.DataProvider.OnRepeatTask += Provider_OnRepeatTask;
      timerCheckVisible.Enabled = true;

      // получение активных полей состояния
      Status status = new Status(device.GetStatus((byte)Status.StatusType.ActualCondition));
      activeStatus = status.GetActiveStatus();
    }

    /// <summary>
    /// The timestamp is taken before Invoke, so it records when the update arrived rather than when
    /// the UI finished. Invoke blocks until the UI thread has rewritten the rows.
    /// </summary>
    protected virtual void Device_OnUpdateData(Device sender, Device.DataType dataType, Device.DataLocation dataLocation, object value, bool remove)
    {
      DateTime timestamp = DateTime.Now;
      Invoke(new Action(() =>
      {
        if (listViewState != null && !listViewState.IsDisposed && listViewState.IsHandleCreated)
        {
          foreach (ListViewItem item in listViewState.Items)
          {
            // A row name is the data type plus a location letter. For example, SoftwareVersion
            // from an external source matches "SoftwareVersione", and from any other location it
            // matches "SoftwareVersioni".
            if (item.Name == dataType.ToString() + (dataLocation == Device.DataLocation.External ? 'e' : 'i'))
            {
              // The row text comes from device.FormatValue, not from the value argument. A null
              // text leaves the old text in place but still paints the row red.
              string text = device.FormatValue;
              if (text != null)
                item.SubItems[1].Text = text;
              // A text ending in '*' marks a bad reading and paints the row red. Any other text
              // restores the list's default colour.
              if (text == null || text != null && text[text.Length - 1] == '*')
              {
                item.ForeColor = Color.Red;
                item.SubItems[1].ForeColor = Color.Red;
              }
              else
              {
                item.ForeColor = listViewState.ForeColor;
                item.SubItems[1].ForeColor = listViewState.ForeColor;
              }
              break;
            }
          }

          // For a runtime Clock update, this shows the device time plus the session stopwatch. For
          // example, a value of 12:00:00 with 90000 ms elapsed displays 12:01:30. A row named
          // "Clocki" must already exist in the short list.
          if (dataLocation == Device.DataLocation.Runtime && dataType == Device.DataType.Clock)
          {
            TimeSpan sessionTime = TimeSpan.FromMilliseconds((int)stopwatchSessionTime.ElapsedMilliseconds);
            DateTime dt = Convert.ToDateTime(value).Add(sessionTime);
            listViewState.Items.Find(dataType.ToString() + 'i', false)[0].SubItems[1].Text = dt.FormatFullTime(device.Version3Plus);
          }
        }

        // The full list gets the same matching and colouring, but not the clock adjustment.
        if (listViewFullState != null && !listViewFullState.IsDisposed && listViewFullState.IsHandleCreated)
        {
          foreach (ListViewItem item in listViewFullState.Items)
          {
            if (item.Name == dataType.ToString() + (dataLocation == Device.DataLocation.External ? 'e' : 'i'))
            {
              string text = device.FormatValue;
              if (text != null)
                item.SubItems[1].Text = text;
              if (text == null || text != null && text[text.Length - 1] == '*')
              {
                item.ForeColor = Color.Red;
                item.SubItems[1].ForeColor = Color.Red;
              }
              else
              {
                item.ForeColor = listViewFullState.ForeColor;
                item.SubItems[1].ForeColor = listViewFullState.ForeColor;
              }
              break;
            }
          }
        }
      }));

      // This runs on the caller's thread after Invoke returns, so the timestamps are locked
      // against the timer's tick. A removal drops the timestamp so the next tick re-reads that
      // type, and otherwise stored timestamps only move forward.
      lock (lastDataTypeTimestamp)
      {
        if (remove)
        {
          lastDataTypeTimestamp.Remove(dataType);
        }
        else if (lastDataTypeTimestamp.ContainsKey(dataType))
        {
          DateTime lastTimestamp = lastDataTypeTimestamp[dataType];
          if (lastTimestamp < timestamp)
            lastDataTypeTimestamp[dataType] = timestamp;
        }
        else
        {
          lastDataTypeTimestamp.Add(dataType, timestamp);
        }
      }
    }

    /// <summary>
    /// Returns the named module-control field's value as raw bytes. The result is null when the
    /// device is not an IModuleControlProvider, the field is absent, or its value is not a byte[].
    /// </summary>
    protected virtual byte[] GetByteArrayFieldByName(string name)
    {
      if (device is DevicesCommon.IModuleControlProvider)
      {
        DevicesCommon.ModuleControl.Field field = (device as DevicesCommon.IModuleControlProvider).ModuleControl[name];
        if (field != null)
          return field.Value as byte[];
      }

      return null;
    }

    void timerCheckVisible_Tick(object sender, EventArgs e)
    {
      // The timer is stopped for the duration of the tick and restarted at its end, so ticks do
      // not pile up while reads run.
      timerCheckVisible.Enabled = false;

      if (Visible)
      {
        if (device is DevicesCommon.IDevicePauseable)
        {
          // On each visible tick, a pauseable device has the provider keep its connection while
          // paused and is then unpaused.
          device.DataProvider.KeepConnectionChanged((device as DevicesCommon.IDevicePauseable).State == Common.Connection.Paused);
          device.UnPause();
        }

        foreach (Device.DataType dataType in runtimeDataTypes)
        {
          DateTime lastTS;
          bool stale;
          // Only the lookup is locked. The age is checked on the copied timestamp. For example,
          // with RefreshTime 5 a reading 7 s old gives 7 > 5, so the type is re-read, while one
          // exactly 5 s old is not.
          lock (lastDataTypeTimestamp)
            stale = !lastDataTypeTimestamp.TryGetValue(dataType, out lastTS);
          if (!stale) stale = ((DateTime.Now - lastTS).TotalSeconds > device.RefreshTime(dataType));
          if (stale)
            device.ReadValue(dataType);
        }
      }

      timerCheckVisible.Enabled = true;
    }

    /// <summary>
    /// Any repeated provider task sets the device state to DataOk.
    /// </summary>
    void Provider_OnRepeatTask(DeviceTask task)
    {
      device.UpdateState(Device.State.DataOk);
    }

    /// <summary>
    /// Writes each entry in ascending key order as the key byte, a UInt16 length and the bytes, all
    /// little-endian. For example, {3: AA BB} becomes 03 02 00 AA BB.
    /// </summary>
    byte[] CreateStatusRequest(SortedDictionary<byte, byte[]> controlData)
    {
      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter bw = new BinaryWriter(ms))
      {
        foreach (KeyValuePair<byte, byte[]> entry in controlData)
        {
          bw.Write(entry.Key);
          bw.Write((ushort)entry.Value.Length);
          bw.Write(entry.Value);
        }
        return ms.ToArray();
      }
    }

    protected virtual byte[] CreateCancelStatusRequest()
    {
      return device.CreateCancelStatusRequest();
    }

    protected virtual SortedDictionary<byte, byte[]> GetControlData(bool resetControlTrigger)
    {
      // Sends the StatusView command before building the request from activeStatus. The base
      // version does not read resetControlTrigger.
      device.WriteInternalCommand("StatusView");
      return device.CreateStatusRequest(activeStatus);
    }

    bool IsControlDataEqual(SortedDictionary<byte, byte[]> data0, SortedDictionary<byte, byte[]> data1)
    {
      // Checks only data0's keys against data1. For example, {1:[0]} against {1:[0], 2:[1]} gives
      // true, but the reverse gives false.
      return data0.All(entry => data1.ContainsKey(entry.Key) && entry.Value.SequenceEqual(data1[entry.Key]));
    }

    void CheckDataActual()
    {
      LoadStates(new StateInfo(0), true);
      LoadStates(new StateInfo(0), false);
    }

    void splitButtonExportLog_Click(object sender, EventArgs e)
    {
      // The file name is relative, so it resolves against the process's current directory.
      device.ExportLog("log.zip");
    }

    void clearLogToolStripMenuItem_Click(object sender, EventArgs e)
    {
      device.ClearLog();
    }

    void splitButtonCANLog_Click(object sender, EventArgs e)
    {
      // Uses only the first listener present, checking CAN, then UART, then I2C. The CAN log is
      // cleared through device.ClearLog and the other two through their own Clear, each after the
      // file is written and closed.
      if (device.LogListener != null)
      {
        if (saveFileDialogLog.ShowDialog() == DialogResult.OK)
        {
          // Writes with a 25 MB buffer and write-through.
          using (FileStream fileStream = File.Create(saveFileDialogLog.FileName, 1024 * 1024 * 25, FileOptions.WriteThrough))
          {
            device.LogListener.Write(fileStream);
          }
          device.ClearLog();

          MessageBox.Show("Файл успешно сохранен", "NORSAVIA-Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
      else if (device.LogListenerUart != null)
      {
        if (saveFileDialogLog.ShowDialog() == DialogResult.OK)
        {
          using (FileStream fileStream = File.Create(saveFileDialogLog.FileName, 1024 * 1024 * 25, FileOptions.WriteThrough))
          {
            device.LogListenerUart.Write(fileStream);
          }
          device.LogListenerUart.Clear();

          MessageBox.Show("Файл успешно сохранен", "MelreLor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
      else if (device.LogListenerI2c != null)
      {
        if (saveFileDialogLog.ShowDialog() == DialogResult.OK)
        {
          using (FileStream fileStream = File.Create(saveFileDialogLog.FileName, 1024 * 1024 * 1, FileOptions.WriteThrough))
          {
            device.LogListenerI2c.Write(fileStream);
          }
          device.LogListenerI2c.Clear();

          MessageBox.Show("Файл успешно сохранен", "MelreLor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
    }

    void canSpeedSearchToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The dialog is modal and is disposed when it closes. Nothing happens without a CAN
      // listener.
      if (device.LogListener != null)
      {
        using (CANSearchSpeed form = new CANSearchSpeed(device))
        {
          form.ShowDialog();
        }
      }
    }

    void canTestToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (device.LogListener != null)
      {
        using (CANTest form = new CANTest(device))
        {
          form.ShowDialog();
        }
      }
    }

    void splitButtonReboot_Click(object sender, EventArgs e)
    {
      device.ResetUploadDataCache();
      // Resets the upload data cache, then queues a reboot task on the provider with the device's
      // own callback.
      device.DataProvider.AddTask(device.CreateRebootTask(new DeviceTask.Callback(device.RebootTaskCallback)));
    }

    void buttonSetDefaultSettings_Click(object sender, EventArgs e)
    {
      device.ReadDevice("DefaultSettings");
    }

    void splitButtonTestCall_Click(object sender, EventArgs e)
    {
      // Falls back to a new GSM-codeset source when the device has no test source.
      ESource testSource = device.TestSource ?? new ESource(Codeset.GSM);
      device.Call(testSource.Source, null);
    }

    /// <summary>
    /// Shows the current value, sends GsmModemTest, then polls the GSM test status on the UI
    /// thread. It stops when the status is active or after RefreshTime(GSMModemTest) seconds. Each
    /// pass appends the elapsed time, so 2345 ms shows as "(2.3s)".
    /// </summary>
    void gsmModemTestToolStripMenuItem_Click(object sender, EventArgs e)
    {
      DateTime t = DateTime.Now;
      listViewState.Items.Find(Device.DataType.GSMModemTest.ToString() + 'i', false)[0].SubItems[1].Text = device.FormatValue;
      device.WriteInternalCommand("GsmModemTest");
      while (true)
      {
        if ((DateTime.Now - t).TotalSeconds > device.RefreshTime(Device.DataType.GSMModemTest))
          break;

        Status status = new Status(device.GetStatus((byte)Status.StatusType.GsmModemTest));
        listViewState.Items.Find(Device.DataType.GSMModemTest.ToString() + 'i', false)[0].SubItems[1].Text = string.Format("{0} ({1:0.0}s)", device.FormatValue, (DateTime.Now - t).TotalMilliseconds / 1000.0);
        if (status != null && status.Active)
          break;
      }
    }

    void gpsResetToolStripMenuItem_Click(object sender, EventArgs e)
    {
      device.WriteInternalCommand("GpsReset");
    }

    /// <summary>
    /// With control true this fills the short list, otherwise the full list. It skips states whose
    /// Control flag differs, and radio states from Type_E. Existing rows are updated in place and
    /// new rows are appended.
    /// </summary>
    public void LoadStates(StateInfo states, bool control)
    {
      ListView lView;
      if (control)
        lView = this.listViewState;
      else
        lView = this.listViewFullState;
      foreach (StateInfo state in states)
      {
        if (control != state.Control)
          continue;
        if (state is RadioState && state.Source == Source.Type_E)
          continue;

        // The row key is Name plus Code (or nothing) plus 'e' for Type_E or 'i' otherwise. For
        // example, Name "Voltage", Code "12" and Source Type_E give "Voltage12e".
        ListViewItem item = lView.Items.Find(state.Name + (state.Code == null ? "" : state.Code) + (state.Source == Source.Type_E ? 'e' : 'i'), false).FirstOrDefault();

        string value;
        // A set source other than Type_O is read from the device and trimmed. Any exception
        // becomes "*", which paints red. Otherwise the state supplies its own value.
        if (state.Source != null && state.Source != Source.Type_O)
        {
          try { value = device.GetValue(state.Source, state.Code, state.Operand, state.Name, state.Codeset).Trim(); }
          catch (Exception) { value = "*"; }
        }
        else
          value = state.Value();

        if (item != null)
        {
          item.SubItems[1].Text = value;
          if (value == null || value != null && value[value.Length - 1] == '*')
          {
            item.ForeColor = Color.Red;
            item.SubItems[1].ForeColor = Color.Red;
          }
          else
          {
            item.ForeColor = lView.ForeColor;
            item.SubItems[1].ForeColor = lView.ForeColor;
          }
        }
        else
        {
          // The array is sized by the short list's columns for either list. Both lists have two
          // columns.
          string[] subitems = new string[listViewState.Columns.Count];
          subitems[0] = state.Name;
          subitems[1] = value;
          item = new ListViewItem(subitems, -1) { Name = state.Name + (state.Code == null ? "" : state.Code) + (state.Source == Source.Type_E ? 'e' : 'i'), ForeColor = SystemColors.WindowText };
          lView.Items.Add(item);
          if (value == null || value != null && value[value.Length - 1] == '*')
          {
            item.ForeColor = Color.Red;
            item.SubItems[1].ForeColor = Color.Red;
          }
        }
      }
    }

    /// <summary>
    /// The data holds a UInt16 length followed by that many payload bytes. "InterfaceStatus" takes
    /// the data source from payload byte 2, reconfigures the pages and then falls through to the
    /// flag path. "ScanCounters" places payload bytes 4 and 5 at offsets 2 and 3 of a zeroed
    /// four-byte buffer read by GetUInt32. "SettingsGSM_Connection_Quality" returns "True" or
    /// "False".
    /// </summary>
    protected string BitViewerConverter(byte[] data, object tag)
    {
      using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
      {
        UInt16 length = br.ReadUInt16();
        byte[] bits = br.ReadBytes(length);
        if (tag.ToString() == "InterfaceStatus")
        {
          device.DataSource = (DataSource)bits[2];
          ConfigurePagesUI();
        }
        if (tag.ToString() == "ScanCounters")
        {
          byte[] bytes = { 0x00, 0x00, 0x00, 0x00 };
          Array.Copy(bits, 4, bytes, 2, 2);
          return bytes.GetUInt32(0).ToString();
        }
        if (tag.ToString() == "SettingsGSM_Connection_Quality")
        {
          return (bits[0] == (byte)device.GSMConnectionQuality).ToString();
        }

        // The keys are filled from the first tag only and reused on later calls; the result slots
        // start as "false" on each call. The tag is '|'-separated: even entries hold ';'-separated
        // item names, odd entries hold the text used when a group's last item is set.
        if (bitViewerKeys.Count == 0)
          bitViewerKeys.AddRange(tag.ToString().Split('|'));
        bitViewerData.Clear();
        foreach (string key in bitViewerKeys)
          bitViewerData.Add("false");
        // Runs (Count - 1) / 2 groups. Five keys give two groups, at entries 0 and 2. Four keys
        // give one group.
        for (int j = 0; j < (bitViewerKeys.Count - 1) / 2; ++j)
        {
          var items = bitViewerKeys[2 * j].Split(';');
          foreach (var item in items) 
          {
            // On version 3+ units, the items DataConditions, Alarms and Alarms2 test the UInt32 at
            // payload offsets 4, 8 and 12. A nonzero value sets the group slot to "true" and skips
            // the bit test.
            if (device.Version3Plus)
            {
              byte[] databytes = new byte[] { 0x00, 0x00, 0x00, 0x00 };
              Array.Copy(bits, 4, databytes, 0, 4);
              bool fDataConditions = item == "DataConditions" && (BitConverter.ToUInt32(databytes, 0) != 0x00000000);

              databytes = new byte[] { 0x00, 0x00, 0x00, 0x00 };
              Array.Copy(bits, 8, databytes, 0, 4);
              bool fAlarms = item == "Alarms" && (BitConverter.ToUInt32(databytes, 0) != 0x00000000);
              
              databytes = new byte[] { 0x00, 0x00, 0x00, 0x00 };
              Array.Copy(bits, 12, databytes, 0, 4);
              bool fAlarms2 = item == "Alarms2" && (BitConverter.ToUInt32(databytes, 0) != 0x00000000);
              
              if (fDataConditions || fAlarms || fAlarms2)
              {
                bitViewerData[2 * j] = "true";
                continue;
              }
            }

            // The item's last character is taken as a number n, and payload byte 2n+1 is tested
            // for nonzero. For example, "bitFlag3" tests byte 7. A set item writes its own name,
            // except the group's last item, which writes the following odd entry. Later set items
            // overwrite earlier ones.
            if (BitConverter.ToBoolean(bits, 2 * item.Substring(item.Length - 1).ToInt32() + 1))
            {
              int id = bitViewerKeys[2 * j].Split(';').ToList().IndexOf(item);
              int k = id == items.Length - 1 ? 1 : 0;
              bitViewerData[2 * j] = k == 0 ? item : bitViewerKeys[2 * j + 1];
            }
          }
        }

        // Joins the slots, drops "bitFlag0" and "bitFlag1", and pads with "0" to an even length.
        // For example, slots "bitFlag1" and "false" become "false", which pads to "false0".
        var flags = string.Join("", bitViewerData.ToArray()).Replace("bitFlag0", "").Replace("bitFlag1", "");
        return flags.Length % 2 != 0 ? flags + "0" : flags;
      }
    }

    string ConnectionQualitySourceConverter(byte[] data, object tag)
    {
      if (data == null)
        return null;

      // Reads an Int32 at offset 0 as a ConnectionQualitySource and returns its description. Null
      // data gives null.
      return ((ConnectionQualitySource)data.GetInt32(0)).GetDescription();
    }

    string CheckVersion3Plus(object data, object tag)
    {
      // A tag of "true" returns "3+" only on version 3+ units. A tag of "false" returns "ОМС" only
      // on other units. Every other combination returns null.
      string str = (string)tag == "true" ? "3+" : "ОМС";
      return (device.Version3Plus ? "true" : "false") == (string)tag ? str : null;
    }

    System.ComponentModel.IContainer components;
    System.Windows.Forms.Timer timerCheckVisible;
    SaveFileDialog saveFileDialogLog;
    ContextMenuStrip contextMenuStripLog;
    ToolStripMenuItem clearLogToolStripMenuItem;
    ContextMenuStrip contextMenuStripCAN;
    ToolStripMenuItem canSpeedSearchToolStripMenuItem;
    Panel panelState;
    TabControlExtra tabControlExtraDevices;
    TabPage tabPageState;
    TabPage tabPageFullState;
    GroupBox groupBoxModuleControl;
    TabControl tabControlModuleControl;
    TabPage tabPageModuleControl_General;
    SplitButton splitButtonExportLog;
    Button buttonSetDefaultSettings;
    SplitButton splitButtonCANLog;
    SplitButton splitButtonReboot;
    SplitButton splitButtonTestCall;
    ContextMenuStrip contextMenuStripReboot;
    ToolStripMenuItem gsmModemTestToolStripMenuItem;
    ToolStripMenuItem canTestToolStripMenuItem;
    ToolStripMenuItem gpsResetToolStripMenuItem;
    Label labelExchangeErrors;

    /// <summary>
    /// Removes the two handlers added in OnLoad, only when disposing. The provider may be null by
    /// then, so it is checked.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      if (disposing)
      {
        device.OnUpdateData -= Device_OnUpdateData;
        if (device.DataProvider != null)
          device.DataProvider.OnRepeatTask -= Provider_OnRepeatTask;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the child controls. The 1000 ms timer drives polling, the split buttons open their
    /// context menus, and both state tabs are added here before the constructor detaches them. Load
    /// is wired at the end.
    /// </summary>
    void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      timerCheckVisible = new System.Windows.Forms.Timer(components);
      saveFileDialogLog = new SaveFileDialog();
      contextMenuStripLog = new ContextMenuStrip(components);
      clearLogToolStripMenuItem = new ToolStripMenuItem();
      contextMenuStripCAN = new ContextMenuStrip(components);
      canSpeedSearchToolStripMenuItem = new ToolStripMenuItem();
      canTestToolStripMenuItem = new ToolStripMenuItem();
      contextMenuStripReboot = new ContextMenuStrip(components);
      gsmModemTestToolStripMenuItem = new ToolStripMenuItem();
      gpsResetToolStripMenuItem = new ToolStripMenuItem();
      panelState = new Panel();
      tabControlExtraDevices = new TabControlExtra();
      tabPageState = new TabPage();
      tabPageFullState = new TabPage();
      groupBoxModuleControl = new GroupBox();
      tabControlModuleControl = new TabControl();
      tabPageModuleControl_General = new TabPage();
      splitButtonExportLog = new SplitButton();
      buttonSetDefaultSettings = new Button();
      splitButtonCANLog = new SplitButton();
      splitButtonReboot = new SplitButton();
      splitButtonTestCall = new SplitButton();
      labelExchangeErrors = new Label();
      contextMenuStripLog.SuspendLayout();
      contextMenuStripCAN.SuspendLayout();
      contextMenuStripReboot.SuspendLayout();
      tabControlExtraDevices.SuspendLayout();
      tabPageState.SuspendLayout();
      groupBoxModuleControl.SuspendLayout();
      tabControlModuleControl.SuspendLayout();
      tabPageModuleControl_General.SuspendLayout();
      SuspendLayout();

      timerCheckVisible.Interval = 1000;
      timerCheckVisible.Tick += new EventHandler(timerCheckVisible_Tick);

      contextMenuStripLog.Items.AddRange(new ToolStripItem[] { clearLogToolStripMenuItem });
      contextMenuStripLog.Name = "contextMenuStripLog";
      clearLogToolStripMenuItem.Name = "clearLogToolStripMenuItem";
      clearLogToolStripMenuItem.Text = "Очистить лог";
      clearLogToolStripMenuItem.Click += new EventHandler(clearLogToolStripMenuItem_Click);

      contextMenuStripCAN.Items.AddRange(new ToolStripItem[] { canSpeedSearchToolStripMenuItem, canTestToolStripMenuItem });
      contextMenuStripCAN.Name = "contextMenuStripCAN";
      canSpeedSearchToolStripMenuItem.Name = "canSpeedSearchToolStripMenuItem";
      canSpeedSearchToolStripMenuItem.Text = "Поиск скорости CAN";
      canSpeedSearchToolStripMenuItem.Click += new EventHandler(canSpeedSearchToolStripMenuItem_Click);
      canTestToolStripMenuItem.Name = "canTestToolStripMenuItem";
      canTestToolStripMenuItem.Text = "Тест CAN";
      canTestToolStripMenuItem.Click += new EventHandler(canTestToolStripMenuItem_Click);

      contextMenuStripReboot.Items.AddRange(new ToolStripItem[] { gsmModemTestToolStripMenuItem, gpsResetToolStripMenuItem });
      contextMenuStripReboot.Name = "contextMenuStripReboot";
      gsmModemTestToolStripMenuItem.Name = "gsmModemTestToolStripMenuItem";
      gsmModemTestToolStripMenuItem.Text = "Тест GSM модема";
      gsmModemTestToolStripMenuItem.Click += new EventHandler(gsmModemTestToolStripMenuItem_Click);
      gpsResetToolStripMenuItem.Name = "gpsResetToolStripMenuItem";
      gpsResetToolStripMenuItem.Text = "Сброс GPS";
      gpsResetToolStripMenuItem.Click += new EventHandler(gpsResetToolStripMenuItem_Click);

      panelState.AutoScroll = true;
      panelState.Dock = DockStyle.Fill;
      panelState.Name = "panelState";

      tabPageState.Controls.Add(panelState);
      tabPageState.Name = "tabPageState";
      tabPageState.Text = "Состояние";
      tabPageState.UseVisualStyleBackColor = true;

      tabPageFullState.Name = "tabPageFullState";
      tabPageFullState.Text = "Полное состояние";
      tabPageFullState.UseVisualStyleBackColor = true;

      tabControlExtraDevices.Controls.Add(tabPageState);
      tabControlExtraDevices.Controls.Add(tabPageFullState);
      tabControlExtraDevices.Dock = DockStyle.Fill;
      tabControlExtraDevices.Name = "tabControlExtraDevices";
      tabControlExtraDevices.SelectedIndex = 0;

      splitButtonExportLog.Location = new Point(6, 6);
      splitButtonExportLog.Name = "splitButtonExportLog";
      splitButtonExportLog.Size = new Size(160, 25);
      splitButtonExportLog.ShowSplit = true;
      splitButtonExportLog.SplitMenuStrip = contextMenuStripLog;
      splitButtonExportLog.Text = "Экспорт лога";
      splitButtonExportLog.UseVisualStyleBackColor = true;
      splitButtonExportLog.Click += new EventHandler(splitButtonExportLog_Click);

      splitButtonCANLog.Location = new Point(172, 6);
      splitButtonCANLog.Name = "splitButtonCANLog";
      splitButtonCANLog.Size = new Size(160, 25);
      splitButtonCANLog.ShowSplit = true;
      splitButtonCANLog.SplitMenuStrip = contextMenuStripCAN;
      splitButtonCANLog.Text = "Лог CAN";
      splitButtonCANLog.UseVisualStyleBackColor = true;
      splitButtonCANLog.Click += new EventHandler(splitButtonCANLog_Click);

      splitButtonReboot.Location = new Point(6, 37);
      splitButtonReboot.Name = "splitButtonReboot";
      splitButtonReboot.Size = new Size(160, 25);
      splitButtonReboot.ShowSplit = true;
      splitButtonReboot.SplitMenuStrip = contextMenuStripReboot;
      splitButtonReboot.Text = "Перезагрузка";
      splitButtonReboot.UseVisualStyleBackColor = true;
      splitButtonReboot.Click += new EventHandler(splitButtonReboot_Click);

      splitButtonTestCall.Location = new Point(172, 37);
      splitButtonTestCall.Name = "splitButtonTestCall";
      splitButtonTestCall.Size = new Size(160, 25);
      splitButtonTestCall.Text = "Тестовый звонок";
      splitButtonTestCall.UseVisualStyleBackColor = true;
      splitButtonTestCall.Click += new EventHandler(splitButtonTestCall_Click);

      buttonSetDefaultSettings.Location = new Point(6, 68);
      buttonSetDefaultSettings.Name = "buttonSetDefaultSettings";
      buttonSetDefaultSettings.Size = new Size(326, 25);
      buttonSetDefaultSettings.Text = "Настройки по умолчанию";
      buttonSetDefaultSettings.UseVisualStyleBackColor = true;
      buttonSetDefaultSettings.Click += new EventHandler(buttonSetDefaultSettings_Click);

      labelExchangeErrors.AutoSize = true;
      labelExchangeErrors.Location = new Point(6, 100);
      labelExchangeErrors.Name = "labelExchangeErrors";
      labelExchangeErrors.Size = new Size(0, 13);

      tabPageModuleControl_General.Controls.Add(splitButtonExportLog);
      tabPageModuleControl_General.Controls.Add(splitButtonCANLog);
      tabPageModuleControl_General.Controls.Add(splitButtonReboot);
      tabPageModuleControl_General.Controls.Add(splitButtonTestCall);
      tabPageModuleControl_General.Controls.Add(buttonSetDefaultSettings);
      tabPageModuleControl_General.Controls.Add(labelExchangeErrors);
      tabPageModuleControl_General.Name = "tabPageModuleControl_General";
      tabPageModuleControl_General.Padding = new Padding(3);
      tabPageModuleControl_General.Text = "Общее";
      tabPageModuleControl_General.UseVisualStyleBackColor = true;

      tabControlModuleControl.Controls.Add(tabPageModuleControl_General);
      tabControlModuleControl.Dock = DockStyle.Fill;
      tabControlModuleControl.Name = "tabControlModuleControl";
      tabControlModuleControl.SelectedIndex = 0;

      groupBoxModuleControl.Controls.Add(tabControlModuleControl);
      groupBoxModuleControl.Dock = DockStyle.Bottom;
      groupBoxModuleControl.Name = "groupBoxModuleControl";
      groupBoxModuleControl.Size = new Size(600, 160);
      groupBoxModuleControl.Text = "Управление модулем";

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(tabControlExtraDevices);
      Controls.Add(groupBoxModuleControl);
      Name = "X21ServiceControl_State";
      Size = new Size(600, 500);
      Load += new EventHandler(X21ServiceControl_State_Load);

      contextMenuStripLog.ResumeLayout(false);
      contextMenuStripCAN.ResumeLayout(false);
      contextMenuStripReboot.ResumeLayout(false);
      tabPageState.ResumeLayout(false);
      tabControlExtraDevices.ResumeLayout(false);
      tabPageModuleControl_General.ResumeLayout(false);
      tabPageModuleControl_General.PerformLayout();
      tabControlModuleControl.ResumeLayout(false);
      groupBoxModuleControl.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
