using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using ZedGraph;
using System.Globalization;
using Ionic.Zlib;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace MelreLor
{
    public partial class CANAnalyzer : Form
    {
        /// <summary>
        /// Index of the tab that was selected before the latest change. LoadItemsWithFilter and
        /// FormClosing rely on it.
        /// </summary>
        int currentTabIndex = 0;
        List<CheckBox> byteSelectors;
        private int byteSelectorIndex = 0;

        bool minusRequest = false;

        /// <summary>
        /// Math expressions, one numbered entry per line.
        /// </summary>
        string mathSamplesPath = $"{Application.UserAppDataPath}/mathSamples.txt";

        /// <summary>
        /// Struct result of the last Filter run, read by the graph and the tooltips. Its default,
        /// with null lines and values, means nothing to show.
        /// </summary>
        FilterResult filterResult;
        /// <summary>
        /// Raised while LoadViewData sets controls, so their change events don't run UpdateView on
        /// half-set state.
        /// </summary>
        bool disableUpdateView = false;
        /// <summary>
        /// Raised while the log text is replaced, so the graph is redrawn once afterwards.
        /// </summary>
        bool graphUpdateDisable = false;

        Point _imageLocation;
        Point _imgHitArea;

        public CANAnalyzer()
        {
            InitializeComponent();

            // List position must equal byte index 0..7, because navigation and byteSelectorIndex
            // address boxes by position.
            byteSelectors = new List<CheckBox>() { checkBoxB0, checkBoxB1, checkBoxB2, checkBoxB3, checkBoxB4, checkBoxB5, checkBoxB6, checkBoxB7 };

            if (checkBoxUseRealTime.Checked)
            {
                checkBoxUseRealTime.CheckState = CheckState.Indeterminate;
            }
            ShowLog(true);

            //create ZedGraph handler
            zedGraphControlResult.PointValueEvent += zedGraphControlResult_PointValueEvent;

            currentTabIndex = tabControlPages.SelectedIndex;

            //table tag
            foreach (TabPage tabPage in tabControlPages.TabPages)
            {
                // Every designer tab gets its own ViewData, so the tab handlers can cast Tag
                // directly.
                tabPage.Tag = new ViewData();
            }

            ComboBoxMathLoad();
        }

        /// <summary>
        /// Tooltip text for a hovered point. Returns null, meaning no tooltip, when the curve index
        /// or point lies outside the current filterResult. Whole numbers print without decimals:
        /// 12.0 shows "12", 12.5 shows "12.5".
        /// </summary>
        string zedGraphControlResult_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            if (curve != null)
            {
                if (curve.Tag != null)
                {
                    int arrayIndex = (int)curve.Tag;
                    if (filterResult.values != null)
                    {
                        if (filterResult.values.Count > arrayIndex)
                        {
                            if (filterResult.values[arrayIndex].Length > iPt)
                            {
                                string label = curve.Label.Text + "[" + (iPt + 1).ToString() + "]";
                                string value = "";

                                if (filterResult.values[arrayIndex][iPt] == (int)filterResult.values[arrayIndex][iPt])
                                {
                                    value = ((int)filterResult.values[arrayIndex][iPt]).ToString();
                                }
                                else
                                {
                                    value = filterResult.values[arrayIndex][iPt].ToString();
                                }

                                // X is read from timestamp at the same point index, so timestamp
                                // must be at least as long as the value row.
                                return label + "\n" + "X: " + filterResult.timestamp[iPt].ToString() + "\n" + "Y: " + value;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses a loader by extension: .xmldata is binary, .can and .log are text lines, and
        /// anything else goes through LoggerStorage.FromFile. A file that can't be read or parsed
        /// shows its error.
        /// </summary>
        private void buttonLoadLog_Click(object sender, EventArgs e)
        {
            try
            {
                if (openFileDialogLog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (openFileDialogLog.FileName.ToLower().EndsWith(".xmldata"))
                        {
                            byte[] data = File.ReadAllBytes(openFileDialogLog.FileName);
                            // The marker is checked here and again inside LoadBinaryData, so an
                            // already expanded buffer passes through unchanged.
                            if (data.Length > 4)
                            {
                                //compression test
                                string dataStr = Encoding.ASCII.GetString(data);
                                if ((dataStr[0] == 'B') && (dataStr[1] == 'A') && (dataStr[2] == 'Z') && (dataStr[3] == '1'))
                                {
                                    byte[] zip = new byte[data.Length - 4];
                                    Buffer.BlockCopy(data, 4, zip, 0, zip.Length);

                                    var ms = new MemoryStream();
                                    using (var compressionStream = new ZlibStream(ms, Ionic.Zlib.CompressionMode.Decompress))
                                    {
                                        compressionStream.Write(zip, 0, zip.Length);
                                        data = ms.ToArray();
                                    }
                                }
                            }
                            LoadData(Application.StartupPath + "/" + openFileDialogLog.FileName, data);
                        }
                        else
                        {
                            var fileName = openFileDialogLog.FileName.ToLower();
                            if ((fileName.EndsWith(".can")) || (fileName.EndsWith(".log")))
                            {
                                LoadData(Application.StartupPath + "/" + openFileDialogLog.FileName, File.ReadAllLines(openFileDialogLog.FileName));
                            }
                            else
                            {
                                var storage = LoggerStorage.FromFile(openFileDialogLog.FileName);
                                if (storage != null)
                                {
                                    LoadData(Application.StartupPath + "/" + openFileDialogLog.FileName, storage);
                                }
                            }
                        }
                    }
                    catch (Exception ex) { MessageBox.Show(ex.Message); }
                }
            }
            catch { }
        }

        public void LoadData(string description, string[] rows)
        {
            var items = LoadStringData(rows);
            if (items != null)
            {
                LoadItems(items, CanHacker.x21ProtocolID, description);
            }
        }

        /// <summary>
        /// Parses space-separated rows: timestamp, channel, hex ID, hex length, then that many hex
        /// bytes. "#" rows are kept as skipped placeholders. Rows with fewer than five fields, a
        /// length outside 0..8 or an unparsable data byte are dropped, so a zero-length frame (four
        /// fields) never loads. Example: "0.125 1 7E8 3 02 10 03" gives ID 0x7E8, length 3, data
        /// {02,10,03}.
        /// </summary>
        private List<Row> LoadStringData(string[] rows)
        {
            List<Row> items = new List<Row>();

            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i].StartsWith("#"))
                {
                    Row newRow = new Row();
                    newRow.skip = true;
                    items.Add(newRow);
                }
                else
                {
                    string[] fields = rows[i].Split(' ');
                    if (fields.Length >= 5)
                    {
                        Row newRow = new Row();
                        // The timestamp parses invariant, as Filter writes it, and throws on bad text.
                        newRow.timestamp = Convert.ToDouble(fields[0], CultureInfo.InvariantCulture);
                        newRow.chIndex = Convert.ToByte(fields[1]);
                        newRow.id = Convert.ToUInt32(fields[2], 16);
                        newRow.length = Convert.ToInt32(fields[3], 16);
                        if ((newRow.length >= 0) && (newRow.length <= 8))
                        {
                            newRow.data = new byte[newRow.length];
                            bool haveInvalidData = false;
                            for (int j = 0; j < newRow.length; j++)
                            {
                                try
                                {
                                    newRow.data[j] = Convert.ToByte(fields[4 + j], 16);
                                }
                                catch
                                {
                                    haveInvalidData = true;
                                    break;
                                }
                            }
                            if (!haveInvalidData)
                            {
                                //compatibility conversion for CanHacker 4.0
                                if (fields.Length > 4 + newRow.length)
                                {
                                    if ((fields[4 + newRow.length] == "R") || (fields[4 + newRow.length] == "T"))
                                    {
                                        CanHacker.CanHacker4_0 = true;

                                        var length = newRow.length;
                                        newRow.length = 8;
                                        newRow.data = new byte[newRow.length];

                                        for (int j = 0; j < length; j++)
                                        {
                                            try
                                            {
                                                newRow.data[j] = Convert.ToByte(fields[4 + j], 16);
                                            }
                                            catch
                                            {
                                                haveInvalidData = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                newRow.skip = false;
                                items.Add(newRow);
                            }
                        }
                    }
                }
            }

            return items;
        }

        public void LoadData(string description, LoggerStorage storage)
        {
            if (storage != null)
            {
                if (storage.XmlData != null)
                {
                    LoadData(description, storage.XmlData);
                }
            }
        }

        public void LoadData(string description, byte[] data)
        {
            try
            {
                var items = LoadBinaryData(data);
                if (items != null)
                {
                    LoadItems(items, CanHacker.x21ProtocolID, description);
                }
            }
            catch { }
        }

        /// <summary>
        /// Layout: optional "BAZ1" marker and zlib body, then a UInt32 item count at offset 0 and
        /// that many SerializedLog.Item structs back to back. With N-byte items, item i starts at 4
        /// + i*N. A count larger than the data makes DataToStruct throw, which LoadData swallows.
        /// </summary>
        private List<Row> LoadBinaryData(byte[] data)
        {
            // Fewer than four bytes skips the marker test and then throws in
            // BitConverter.ToUInt32.
            if (data.Length >= 4)
            {
                //compression test
                string dataStr = Encoding.ASCII.GetString(data);
                if ((dataStr[0] == 'B') && (dataStr[1] == 'A') && (dataStr[2] == 'Z') && (dataStr[3] == '1'))
                {
                    //compressed

                    byte[] zip = new byte[data.Length - 4];
                    Buffer.BlockCopy(data, 4, zip, 0, zip.Length);
                    var ms = new MemoryStream();
                    using (var compressionStream = new ZlibStream(ms, Ionic.Zlib.CompressionMode.Decompress))
                    {
                        compressionStream.Write(zip, 0, zip.Length);
                        data = ms.ToArray();
                    }
                    dataStr = Encoding.ASCII.GetString(data);
                }
                // A buffer that still starts with the marker after one expansion returns null, and
                // both callers then load nothing.
                if ((dataStr.Length >= 4) && (dataStr[0] == 'B') && (dataStr[1] == 'A') && (dataStr[2] == 'Z') && (dataStr[3] == '1'))
                {
                    //compression failed
                    return null;
                }
            }

            List<Row> items = new List<Row>();
            UInt32 itemsLength = BitConverter.ToUInt32(data, 0);
            int p = 4;
            int itemStructSize = Utils.GetStructSize<SerializedLog.Item>();
            for (UInt32 i = 0; i < itemsLength; i++)
            {
                var item = Utils.DataToStruct<SerializedLog.Item>(data, p);
                p += itemStructSize;

                Row newRow = new Row();
                newRow.timestamp = item.timestamp;
                newRow.chIndex = (byte)item.chIndex;
                newRow.id = item.id;
                newRow.length = (int)item.length;
                // data is the struct's own array and length comes from item.length, so the two can
                // differ for rows without an R/T flag. DiffItems ignores such rows.
                newRow.data = item.data;

                //compatibility conversion for CanHacker 4.0
                if ((item.flags == (byte)'R') || (item.flags == (byte)'T'))
                {
                    newRow.length = 8;
                    newRow.data = new byte[newRow.length];

                    int length = (int)item.length;
                    for (int j = 0; j < length; j++)
                    {
                        newRow.data[j] = item.data[j];
                    }
                }

                newRow.skip = false;
                items.Add(newRow);
            }
            return items;
        }

        /// <summary>
        /// Every unskipped frame with an identical unskipped entry in itemsIDsToRemove (same ID,
        /// same bytes) is marked skipped together with all such entries. If anything matched, the
        /// tab is reloaded. Otherwise a marker entry with ID 0 is appended, with count 1 when some
        /// ID was seen and 0 when none was.
        /// </summary>
        private void DiffItems(List<Row> items, string description, List<Row> itemsIDsToRemove)
        {
            int minusAllLost = 0;
            int itemsToMinusCount = 0;

            for (int j = 0; j < items.Count; j++)
            {
                if (items[j].skip)
                {
                    continue;
                }
                // Rows whose data length disagrees with length take no part in the diff.
                if (items[j].data.Length != items[j].length)
                {
                    continue;
                }

                bool foundID = false;
                for (int i = 0; i < itemsIDsToRemove.Count; i++)
                {
                    if (itemsIDsToRemove[i].skip)
                    {
                        continue;
                    }
                    if (items[j].id == itemsIDsToRemove[i].id)
                    {
                        if (items[j].data.Length == itemsIDsToRemove[i].data.Length)
                        {
                            if (Utils.IsArraysEqual(items[j].data, itemsIDsToRemove[i].data))
                            {
                                items[j].skip = true;
                                itemsIDsToRemove[i].skip = true;
                                itemsToMinusCount++;
                                minusAllLost = 1;
                            }
                        }
                        foundID = true;
                    }
                }
                if (foundID)
                {
                    minusAllLost = 1;
                }
            }

            if (itemsToMinusCount > 0)
            {
                LoadItemsWithFilter(items, description);
            }
            else
            {
                comboBoxFilter.Items.Add(new ComboBoxIDItem(0, (uint)minusAllLost));
                comboBoxFilter.Text = comboBoxFilter.Items[comboBoxFilter.Items.Count - 1].ToString();
            }
        }

        /// <summary>
        /// Tab 0 reloads with no preselected ID. Tabs 1 to 3 preselect fixed IDs, and any other tab
        /// uses CanHacker.x21ProtocolID.
        /// </summary>
        private void LoadItemsWithFilter(List<Row> items, string description)
        {
            bool fastLog = ((currentTabIndex == 0) ? true : false);
            if (fastLog)
            {
                LoadItems(items, 0, description);
            }
            else
            {
                uint x21ProtocolID = CanHacker.x21ProtocolID;
                if ((currentTabIndex == 1) || (currentTabIndex == 2))
                {
                    x21ProtocolID = 0x0000002A;
                }
                if (currentTabIndex == 3)
                {
                    x21ProtocolID = 0x00000026;
                }
                LoadItems(items, x21ProtocolID, description);
            }
        }

        /// <summary>
        /// Builds a fresh ViewData for the selected tab from the ID histogram. Nothing is stored
        /// when no unskipped row exists, so an empty or comment-only log keeps the old view. An ID
        /// of 0 disables preselection and leaves index 0, the lowest ID.
        /// </summary>
        private void LoadItems(List<Row> items, uint x21ProtocolID, string description)
        {
            var viewData = new ViewData();
            foreach (var t in FoundIDs(items))
            {
                if (x21ProtocolID != 0)
                {
                    if (t.Key == x21ProtocolID)
                    {
                        viewData.currentIDIndex = viewData.ids.Count;
                    }
                }
                viewData.ids.Add(new ComboBoxIDItem(t.Key, t.Value));
            }
            if (viewData.ids.Count > 0)
            {
                viewData.items = items;
                viewData.description = description;
                viewData.useMath = true;

                tabControlPages.SelectedTab.Tag = viewData;
                LoadViewData(viewData, false);
                UpdateView();

                if (currentTabIndex != 0)
                {
                    // The switch to tab 0 changes currentTabIndex, so the loaded tab is kept here.
                    var tabIndex = currentTabIndex;
                    tabControlPages.SelectedIndex = 0;
                    tabControlPages.SelectedIndex = tabIndex;
                }
            }
        }

        /// <summary>
        /// Counts unskipped rows per ID, sorted ascending. This order drives the filter list and
        /// Ctrl+I/Ctrl+U. Example: IDs 0x100, 0x7E8, 0x100 give {0x100: 2, 0x7E8: 1}.
        /// </summary>
        private SortedDictionary<uint, uint> FoundIDs(List<Row> items)
        {
            var found_ids = new SortedDictionary<uint, uint>();
            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].skip)
                {
                    uint count = 0;
                    if (found_ids.ContainsKey(items[i].id))
                    {
                        count = found_ids[items[i].id];
                        found_ids.Remove(items[i].id);
                    }
                    found_ids.Add(items[i].id, count + 1);
                }
            }

            return found_ids;
        }

        /// <summary>
        /// currentTabIndex changes only after LoadViewData, so code run during the load still sees
        /// the previous tab index.
        /// </summary>
        private void tabControlPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            //update
            var tab = tabControlPages.SelectedTab;
            // The log shown so far belongs to the tab being left.
            var leftViewData = currentTabIndex < tabControlPages.TabCount && tabControlPages.TabPages[currentTabIndex] != tab ? (ViewData)tabControlPages.TabPages[currentTabIndex].Tag : null;
            if ((leftViewData != null) && leftViewData.showLog)
            {
                leftViewData.logStr = richTextBoxResult.Text;
            }
            var viewData = (ViewData)tab.Tag;
            if (viewData != null)
            {
                LoadViewData(viewData, true);
            }

            currentTabIndex = tabControlPages.SelectedIndex;

            ShowLog(false);
        }

        /// <summary>
        /// When show is true the log's visibility is toggled rather than forced on. The caption is
        /// synced before and after, so it always matches the final state.
        /// </summary>
        private void ShowLog(bool show)
        {
            if (richTextBoxResult.Visible)
            {
                toolStripMenuItemShowHideLog.Text = "Hide Log";
            }
            else
            {
                toolStripMenuItemShowHideLog.Text = "Show Log";
            }

            if (show)
            {
                richTextBoxResult.Visible = !richTextBoxResult.Visible;
            }

            if (richTextBoxResult.Visible)
            {
                toolStripMenuItemShowHideLog.Text = "Hide Log";
            }
            else
            {
                toolStripMenuItemShowHideLog.Text = "Show Log";
            }
        }

        /// <summary>
        /// Writes ViewData into the controls with UpdateView suppressed. With leaveSettings false,
        /// currentIDIndex is also selected, and an out-of-range index is ignored. Both paths clear
        /// the filter text, "all bytes" and "only value changes".
        /// </summary>
        private void LoadViewData(ViewData viewData, bool leaveSettings)
        {
            this.disableUpdateView = true;

            if (leaveSettings)
            {
                //item1
                comboBoxFilter.Items.Clear();
                foreach (var t in viewData.ids)
                {
                    comboBoxFilter.Items.Add(t);
                }
                comboBoxFilter.Text = viewData.description;

                //item2
                richTextBoxResult.Text = viewData.logStr;
                checkBoxUseRealTime.Checked = viewData.useRealTime;

                //item3-7 structure
                textBoxFilter.Text = "";

                //item8
                for (int i = 0; i < 8; i++)
                {
                    byteSelectors[i].Checked = viewData.selectedByteSelectors[i];
                }
                checkBoxBAll.Checked = false;
                byteSelectorIndex = viewData.byteSelectorIndex;
                checkBoxOnlyValueChanges.Checked = false;

                //item9
                checkBoxMath.Checked = viewData.useMath;
                comboBoxMath.Text = viewData.mathExpr;
                labelChangeLength.Text = "ChangeLength=0";
            }
            else
            {
                //item1
                comboBoxFilter.Items.Clear();
                foreach (var t in viewData.ids)
                {
                    comboBoxFilter.Items.Add(t);
                }
                comboBoxFilter.Text = viewData.description;

                //item2
                richTextBoxResult.Text = viewData.logStr;
                checkBoxUseRealTime.Checked = viewData.useRealTime;

                //item3-7 structure
                textBoxFilter.Text = "";

                //item8
                for (int i = 0; i < 8; i++)
                {
                    byteSelectors[i].Checked = viewData.selectedByteSelectors[i];
                }
                checkBoxBAll.Checked = false;
                byteSelectorIndex = viewData.byteSelectorIndex;
                checkBoxOnlyValueChanges.Checked = false;

                //item9
                checkBoxMath.Checked = viewData.useMath;
                comboBoxMath.Text = viewData.mathExpr;
                labelChangeLength.Text = "ChangeLength=0";

                try
                {
                    comboBoxFilter.SelectedIndex = viewData.currentIDIndex;
                }
                catch { }
            }

            //views items
            if (viewData.items.Count == 0)
            {
                viewData.items = LoadStringData(richTextBoxResult.Lines);
            }

            //graph
            UpdateGraph();

            this.disableUpdateView = false;
        }

        private void comboBoxFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        void comboBoxMath_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// Re-filters the selected tab's rows by the selected ID, then refreshes the log and the
        /// graph. With no ID selected, the previous filterResult is shown again. On a length change
        /// nothing is redrawn.
        /// </summary>
        void UpdateView()
        {
            if (this.disableUpdateView)
            {
                return;
            }

            //filter loaded items
            var currentItems = comboBoxFilter.SelectedItem != null ? ((ViewData)tabControlPages.SelectedTab.Tag).items : null;
            if (currentItems != null)
            {
                bool changeLength = false;
                filterResult = Filter(currentItems, new uint[] { ((ComboBoxIDItem)comboBoxFilter.SelectedItem).ID }, out changeLength);
                if (changeLength)
                {
                    //cancel processing
                    return;
                }
            }

            //update txtbox
            this.graphUpdateDisable = true;
            if (filterResult.lines != null)
            {
                richTextBoxResult.Lines = filterResult.lines.ToArray();
            }
            else
            {
                richTextBoxResult.Text = "";
            }
            this.graphUpdateDisable = false;

            //update graph
            UpdateGraph();
        }

        /// <summary>
        /// Left and Right move focus between neighbours, while Down and Up jump to the last and
        /// first box. IsInputKey keeps the form from using these keys for its own focus moves.
        /// Space toggles the box at byteSelectorIndex, the last one changed, which need not be the
        /// focused box.
        /// </summary>
        void byteSelector_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (sender is CheckBox)
            {
                var checkBox = (CheckBox)sender;
                if (e.KeyCode == Keys.Left)
                {
                    e.IsInputKey = true;
                    if (byteSelectors.IndexOf(checkBox) > 0)
                    {
                        byteSelectors[byteSelectors.IndexOf(checkBox) - 1].Select();
                    }
                }
                if (e.KeyCode == Keys.Right)
                {
                    e.IsInputKey = true;
                    if (byteSelectors.IndexOf(checkBox) < byteSelectors.Count - 1)
                    {
                        byteSelectors[byteSelectors.IndexOf(checkBox) + 1].Select();
                    }
                }
                if (e.KeyCode == Keys.Down)
                {
                    e.IsInputKey = true;
                    byteSelectors[byteSelectors.Count - 1].Select();
                }
                if (e.KeyCode == Keys.Up)
                {
                    e.IsInputKey = true;
                    byteSelectors[0].Select();
                }
                if (e.KeyCode == Keys.Space)
                {
                    byteSelectors[byteSelectorIndex].Checked = !byteSelectors[byteSelectorIndex].Checked;
                }
            }
        }

        /// <summary>
        /// Records which byte box changed last. UpdateView runs for every change, including changes
        /// made during LoadViewData, where it returns at once.
        /// </summary>
        private void checkBoxBx_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox)
            {
                if ((sender as CheckBox) == checkBoxB0)
                {
                    byteSelectorIndex = 0;
                }
                if ((sender as CheckBox) == checkBoxB1)
                {
                    byteSelectorIndex = 1;
                }
                if ((sender as CheckBox) == checkBoxB2)
                {
                    byteSelectorIndex = 2;
                }
                if ((sender as CheckBox) == checkBoxB3)
                {
                    byteSelectorIndex = 3;
                }
                if ((sender as CheckBox) == checkBoxB4)
                {
                    byteSelectorIndex = 4;
                }
                if ((sender as CheckBox) == checkBoxB5)
                {
                    byteSelectorIndex = 5;
                }
                if ((sender as CheckBox) == checkBoxB6)
                {
                    byteSelectorIndex = 6;
                }
                if ((sender as CheckBox) == checkBoxB7)
                {
                    byteSelectorIndex = 7;
                }
            }

            UpdateView();
        }

        /// <summary>
        /// The X-axis maximum is the value from the last line, or 0 when that line fails to parse
        /// (TryParse zeroes it), not the largest timestamp. max counts parsable lines and bounds
        /// the points per curve, so timestamp and every values row must hold at least max entries.
        /// </summary>
        void UpdateGraph()
        {
            if (this.graphUpdateDisable)
            {
                return;
            }

            double timestampMax = 0;
            int max = 0;
            if (filterResult.lines != null)
            {
                for (int i = 0; i < filterResult.lines.Count; i++)
                {
                    var fields = filterResult.lines[i].Split(' ');

                    if (double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timestampMax))
                    {
                        max++;
                    }
                }
            }

            GraphPane myPane = zedGraphControlResult.GraphPane;
            // Curves are removed back to front so each RemoveAt index stays valid.
            if (myPane.CurveList.Count > 0)
            {
                for (int i = myPane.CurveList.Count - 1; i >= 0; i--)
                {
                    myPane.CurveList.RemoveAt(i);
                }
            }

            // Set the titles and axis labels
            myPane.Title.Text = "Graph";
            myPane.XAxis.Title.Text = "Timestamp";
            myPane.YAxis.Title.Text = "Value";

            myPane.XAxis.Cross = 0.0f;
            myPane.XAxis.Scale.Min = 0;
            myPane.XAxis.Scale.Max = timestampMax;
            myPane.XAxis.Scale.MinGrace = 0;
            myPane.XAxis.Scale.MaxGrace = 0;

            //calc minY and maxY
            double minY = 0, maxY = 1;
            if (filterResult.values != null)
            {
                if (filterResult.values.Count > 0)
                {
                    minY = double.MaxValue;
                    maxY = double.MinValue;
                    for (int j = 0; j < filterResult.values.Count; j++)
                    {
                        for (int i = 0; i < filterResult.values[j].Length; i++)
                        {
                            if (minY > filterResult.values[j][i])
                            {
                                minY = filterResult.values[j][i];
                            }
                            if (maxY < filterResult.values[j][i])
                            {
                                maxY = filterResult.values[j][i];
                            }
                        }
                    }
                }
            }

            //curves
            if (filterResult.values != null)
            {
                if (filterResult.values.Count > 0)
                {
                    double[] timestamps = new double[max];
                    // Without timestamps the zero-filled array becomes the result's timestamp, and
                    // every point sits at X = 0.
                    if (filterResult.timestamp == null)
                    {
                        filterResult.timestamp = timestamps;
                    }

                    for (int i = 0; i < max; i++)
                    {
                        timestamps[i] = filterResult.timestamp[i];
                    }

                    // Colours come from a time-seeded generator, each channel kept below 0xCF, and
                    // change on every redraw.
                    Random random = new Random(DateTime.Now.Millisecond);
                    for (int j = 0; j < filterResult.values.Count; j++)
                    {
                        double[] curveValues = new double[max];
                        PointPairList points = new PointPairList();
                        for (int i = 0; i < max; i++)
                        {
                            curveValues[i] = filterResult.values[j][i];
                            points.Add(timestamps[i], curveValues[i]);
                        }

                        LineItem myCurve = myPane.AddCurve("var #" + (j + 1), points, Color.FromArgb(random.Next(0x00, 0xFF - 0x30), random.Next(0x00, 0xFF - 0x30), random.Next(0x00, 0xFF - 0x30)), SymbolType.None);
                        // The tooltip handler reads this index back to find the curve's value row.
                        myCurve.Tag = j;
                    }
                }
            }

            zedGraphControlResult.IsShowPointValues = true;

            if ((minY != double.MaxValue) && (maxY != double.MinValue))
            {
                myPane.YAxis.Scale.Min = minY - 1;
                myPane.YAxis.Scale.Max = maxY + 1;

                myPane.YAxis.MinorGrid.IsVisible = true;
                myPane.YAxis.Scale.MinorStep = 1; // step of minor grid
                myPane.YAxis.Scale.MaxAuto = true;
                myPane.YAxis.Scale.MinAuto = true;
            }

            zedGraphControlResult.Invalidate();
        }

        /// <summary>
        /// Keeps unskipped rows whose ID is in filters (null keeps every ID) and renders them as
        /// text lines. All kept rows must share the first row's length. The first mismatch marks
        /// that row skipped, adds a "Change Length" counter to the filter text, sets changeLength
        /// and returns the partial result, so each retry drops one more mismatched frame. After
        /// that come the optional only-changes and B7 transforms, then the per-byte value columns.
        /// </summary>
        private FilterResult Filter(List<Row> currentItems, uint[] filters, out bool changeLength)
        {
            changeLength = false;

            var result = new FilterResult();

            for (int i = 0; i < currentItems.Count; i++)
            {
                if (currentItems[i].skip)
                {
                    continue;
                }

                if (filters != null)
                {
                    bool foundFilter = false;
                    for (int j = 0; j < filters.Length; j++)
                    {
                        if (currentItems[i].id == filters[j])
                        {
                            foundFilter = true;
                            break;
                        }
                    }
                    if (!foundFilter)
                    {
                        continue;
                    }
                }

                if (result.lines == null)
                {
                    result.lines = new List<string>();
                }

                if (result.lines.Count == 0)
                {
                    result.packetLength = currentItems[i].length;
                }
                else
                {
                    if (result.packetLength != currentItems[i].length)
                    {
                        this.minusRequest = true;

                        uint count = 1;
                        var index = comboBoxFilter.Text.LastIndexOf("Change Length / cnt=");
                        if (index != -1)
                        {
                            uint.TryParse(comboBoxFilter.Text.Substring(index + 20), out count);
                        }

                        comboBoxFilter.Text = comboBoxFilter.Text.Substring(0, index != -1 ? index - 1 : comboBoxFilter.Text.Length - 4) + " Change Length / cnt=" + (count + 1).ToString();

                        currentItems[i].skip = true;
                        changeLength = true;
                        return result;
                    }
                }

                // Line format is invariant timestamp, channel, hex ID, hex data length, hex bytes.
                // Example: 1.5, channel 0, ID 0x7E8, bytes 02 10 03 gives "1.5 0 7E8 3 02 10 03".
                // The length field is data.Length, so a widened CanHacker 4.0 row shows 8.
                result.lines.Add(currentItems[i].timestamp.ToString(NumberFormatInfo.InvariantInfo) + " " + currentItems[i].chIndex.ToString() + " " + currentItems[i].id.ToString("X") + " " + currentItems[i].data.Length.ToString("X") + " " + Utils.ByteArrayToString(currentItems[i].data));
            }

            if (result.lines == null)
            {
                return result;
            }

            if (result.lines.Count == 0)
            {
                return result;
            }

            // Only field 4, the first data byte, is compared with the previously kept line.
            // Example: first bytes 01 02 01 keep all three lines, while 01 01 02 keep the first
            // and last.
            if (checkBoxOnlyValueChanges.Visible)
            {
                if (checkBoxOnlyValueChanges.Checked)
                {
                    var lines = new List<string>();
                    var lastItem = string.Empty;
                    foreach (var t in result.lines)
                    {
                        var fields = t.Split(' ');
                        if (fields.Length > 0)
                        {
                            if (lastItem != fields[4])
                            {
                                lastItem = fields[4];
                                lines.Add(t);
                            }
                        }
                    }

                    result.lines = lines;
                }
            }

            //if we have one byte, but have a 2 byte structure
            //then we have to convert this into 2 bytes integers (int16)
            if (checkBoxB7.Visible)
            {
                if (checkBoxB7.Checked)
                {
                    var lines = new List<string>();
                    foreach (var line in result.lines)
                    {
                        var fields = line.Split(' ');
                        if (fields.Length > 4)
                        {
                            // A line that raises while its bytes are paired is left out by the
                            // empty catch.
                            try
                            {
                                var bytes = new List<byte>(Utils.StringToByteArray(string.Join("", fields, 4, fields.Length - 4)));
                                if (((bytes.Count & 1) == 1) || (bytes.Count <= 3))
                                {
                                    bytes.Add(0);
                                }

                                var bytesModified = new byte[bytes.Count];
                                int p = 0;
                                for (int j = 0; j < bytes.Count; j += 2)
                                {
                                    bytesModified[p++] = bytes[j];
                                    bytesModified[p++] = bytes[j + 1];
                                }

                                lines.Add(fields[0] + " " + fields[1] + " " + fields[2] + " " + fields[3] + " " + Utils.ByteArrayToString(bytesModified));
                            }
                            catch
                            {
                            }
                        }
                    }
                    result.lines = lines;
                }
            }

            //parse all other colums
            result.timestamp = new double[result.lines.Count];
            result.values = new List<double[]>();
            for (int i = 0; i < result.packetLength; i++)
            {
                result.values.Add(new double[result.lines.Count]);
            }
            for (int i = 0; i < result.lines.Count; i++)
            {
                var fields = result.lines[i].Split(' ');

                double timestamp = 0;
                // A timestamp that fails to parse stays 0 for that line.
                if (double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timestamp))
                {
                    result.timestamp[i] = timestamp;
                }

                byte[] bytes = Utils.StringToByteArray(string.Join("", fields, 4, fields.Length - 4));

                for (int k = 0; k < result.packetLength; k++)
                {
                    result.values[k][i] = bytes[k];
                }
            }

            // Every whole pair of the packet is converted: read low byte first, byte-swapped and
            // reduced by 32768 with UInt16 wrap, then scaled by 0.00001 and stored back as low +
            // 256 × high with the fraction in the low column. Example: bytes 34 12 → 0x1234 →
            // 0x9234 → 0.37428 and 0.
            if (checkBoxB7.Visible)
            {
                if (checkBoxB7.Checked)
                {
                    // s = ((swp(as.int16(U8 C4:Count_H + U8 C4:Count_L << 8) - 32768)) * 0.00001)
                    //                0x2710

                    for (int k = 0; k + 1 < result.packetLength; k += 2)
                    {
                        for (int i = 0; i < result.lines.Count; i++)
                        {
                            UInt16 t = (UInt16)(result.values[k][i] + result.values[k + 1][i] * 256);
                            t = Utils.SwapBytes(t);
                            t = (UInt16)(t - 32768);
                            result.values[k][i] = t % 256;
                            result.values[k + 1][i] = t / 256;
                        }

                        for (int i = 0; i < result.lines.Count; i++)
                        {
                            double t = (UInt16)(result.values[k][i] + result.values[k + 1][i] * 256);
                            t = t * 0.00001;
                            result.values[k][i] = t % 256;
                            result.values[k + 1][i] = (UInt16)t / 256;
                        }
                    }
                }
            }

            // mathValues are carried over from the previous result only when it had more value
            // columns than the first row's length.
            if (filterResult.values != null)
            {
                if (filterResult.values.Count > currentItems[0].length)
                {
                    result.mathValues = filterResult.mathValues;
                }
            }

            return result;
        }

        public static byte[] StringToByteArray(string hex)
        {
            return Utils.StringToByteArray(hex);
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", " ");
        }

        private void comboBoxFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // The shortcut's control character (Ctrl+I is a tab) must not reach the edit box: under
            // Mono it clears the selection.
            e.SuppressKeyPress = (e.KeyData == (Keys.Control | Keys.I)) || (e.KeyData == (Keys.Control | Keys.U));
            if (e.KeyData == (Keys.Control | Keys.I))
            {
                var currentItems = comboBoxFilter.SelectedItem != null ? ((ViewData)tabControlPages.SelectedTab.Tag).items : null;
                if (currentItems != null)
                {
                    var index = FoundIDs(currentItems).Keys.ToList().IndexOf(((ComboBoxIDItem)comboBoxFilter.SelectedItem).ID);
                    if (index != -1)
                    {
                        if (index < FoundIDs(currentItems).Keys.ToList().Count() - 1)
                        {
                            index++;
                            var s = FoundIDs(currentItems).Keys.ToList()[index].ToString("X") + " x" + FoundIDs(currentItems)[FoundIDs(currentItems).Keys.ToList()[index]].ToString();
                            foreach (ComboBoxIDItem item in comboBoxFilter.Items)
                            {
                                if (item.ToString().StartsWith(s))
                                {
                                    comboBoxFilter.SelectedIndex = comboBoxFilter.Items.IndexOf(item);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (e.KeyData == (Keys.Control | Keys.U))
            {
                var currentItems = comboBoxFilter.SelectedItem != null ? ((ViewData)tabControlPages.SelectedTab.Tag).items : null;
                if (currentItems != null)
                {
                    var index = FoundIDs(currentItems).Keys.ToList().IndexOf(((ComboBoxIDItem)comboBoxFilter.SelectedItem).ID);
                    if (index != -1)
                    {
                        if (index > 0)
                        {
                            index--;
                            var s = FoundIDs(currentItems).Keys.ToList()[index].ToString("X") + " x" + FoundIDs(currentItems)[FoundIDs(currentItems).Keys.ToList()[index]].ToString();
                            foreach (ComboBoxIDItem item in comboBoxFilter.Items)
                            {
                                if (item.ToString().StartsWith(s))
                                {
                                    comboBoxFilter.SelectedIndex = comboBoxFilter.Items.IndexOf(item);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        void DisableAllBytes()
        {
            checkBoxBAll.Checked = false;
            checkBoxB0.Checked = false;
            checkBoxB1.Checked = false;
            checkBoxB2.Checked = false;
            checkBoxB3.Checked = false;
            checkBoxB4.Checked = false;
            checkBoxB5.Checked = false;
            checkBoxB6.Checked = false;
            checkBoxB7.Checked = false;
        }

        /// <summary>
        /// Owner-drawn header with a 12×12 close box 15 px in from the right edge. This geometry
        /// must match the hit test in MouseDown. The red cross appears only while the cursor is
        /// over the box when the header repaints.
        /// </summary>
        private void tabControlPages_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage page = tabControlPages.TabPages[e.Index];

            // Get the corresponding tab-header text
            string Title = page.Text;

            // If true, this is the selected page
            if (tabControlPages.SelectedTab.Equals(page))
            {
                using (Brush br = new SolidBrush(Color.White))
                {
                    e.Graphics.FillRectangle(br, e.Bounds);
                }
            }

            SizeF sz = e.Graphics.MeasureString(Title, e.Font);
            e.Graphics.DrawString(Title, e.Font, Brushes.Black, e.Bounds.Left + 6, e.Bounds.Top + (e.Bounds.Height - sz.Height) / 2 + 1);

            Rectangle closeRect;
            closeRect = e.Bounds;
            closeRect.Offset(e.Bounds.Width - 15, 2);
            closeRect.Width = 12;
            closeRect.Height = 12;
            using (Pen pen = new Pen(Color.FromArgb(255, 180, 180, 180))) e.Graphics.DrawRectangle(pen, closeRect);
            using (Pen pen = new Pen(Color.FromArgb(255, 220, 220, 220))) e.Graphics.DrawLine(pen, closeRect.Left + 1, closeRect.Top + 1, closeRect.Right - 2, closeRect.Bottom - 2);
            if (closeRect.Contains(tabControlPages.PointToClient(Cursor.Position)))
            {
                using (Pen pen = new Pen(Color.FromArgb(255, 220, 0, 0))) e.Graphics.DrawLine(pen, closeRect.Right - 4 - (3 * 0) - (2 * 0), closeRect.Top + 3 + 2 * 0, closeRect.Right - 8 - (3 * 0) - (2 * 0), closeRect.Bottom - 3 - 2 * 0);
                using (Pen pen = new Pen(Color.FromArgb(255, 220, 0, 0))) e.Graphics.DrawLine(pen, closeRect.Right - 8 - (3 * 0) - (2 * 0), closeRect.Top + 3 + 2 * 0, closeRect.Right - 4 - (3 * 0) - (2 * 0), closeRect.Bottom - 3 - 2 * 0);
            }
        }

        /// <summary>
        /// Only the selected tab's close box is hit-tested, and the last remaining tab is never
        /// closed. A double left click adds an empty tab with fresh ViewData. A double right click
        /// closes the selected tab.
        /// </summary>
        private void tabControlPages_MouseDown(object sender, MouseEventArgs e)
        {
            Rectangle closeRect = tabControlPages.SelectedIndex >= 0 ? tabControlPages.GetTabRect(tabControlPages.SelectedIndex) : new Rectangle();
            closeRect.Offset(closeRect.Width - 15, 2);
            closeRect.Width = 12;
            closeRect.Height = 12;
            if (closeRect.Contains(e.Location))
            {
                if (tabControlPages.TabCount > 1)
                {
                    if (tabControlPages.SelectedIndex != tabControlPages.TabCount - 1)
                    {
                        minusRequest = true;
                    }
                    tabControlPages.TabPages.RemoveAt(tabControlPages.SelectedIndex);
                    tabControlPages.Invalidate();
                }
                return;
            }

            if (Cursor.Current == Cursors.SizeNS)
                return;
            if ((e.Button == MouseButtons.Right) && (e.Clicks == 1))
            {
                return;
            }
            if ((e.Button == MouseButtons.Left) && (e.Clicks == 2))
            {
                tabControlPages.TabPages.Add("");
                tabControlPages.SelectedIndex = tabControlPages.TabCount - 1;
                tabControlPages.TabPages[tabControlPages.SelectedIndex].Tag = new ViewData();
                LoadViewData((ViewData)tabControlPages.TabPages[tabControlPages.SelectedIndex].Tag, false);
            }
            if ((e.Button == MouseButtons.Right) && (e.Clicks == 2))
            {
                if (tabControlPages.TabCount > 1)
                {
                    tabControlPages.TabPages.RemoveAt(tabControlPages.SelectedIndex);
                    tabControlPages.Invalidate();
                }
            }
        }

        private void tabControlPages_MouseUp(object sender, MouseEventArgs e)
        {
            tabControlPages.Invalidate();
        }

        void ComboBoxMathSetDefaultText()
        {
            if ((comboBoxMath.Items.Count == 0) && (comboBoxMath.Text == string.Empty))
            {
                comboBoxMath.Text = "x1[1]-30";
            }
        }

        /// <summary>
        /// Entries are stored as "N. expression". A text equal to the last entry is not added
        /// again, and the list is renumbered from 1 after each add.
        /// </summary>
        private void buttonComboBoxMathAdd_Click(object sender, EventArgs e)
        {
            if (comboBoxMath.Text == string.Empty)
            {
                return;
            }
            //2. x2[1] / 100
            var ss = comboBoxMath.Text.Split('.');
            if (ss.Length >= 2)
            {
                if (ss[0].EndsWith(" "))
                {
                    if (int.TryParse(ss[0], out int n))
                    {
                        comboBoxMath.Items.RemoveAt(comboBoxMath.SelectedIndex);
                    }
                }
            }
            if (comboBoxMath.Items.Count > 0)
            {
                if (comboBoxMath.Items[comboBoxMath.Items.Count - 1].ToString() == comboBoxMath.Text)
                {
                    return;
                }
            }
            comboBoxMath.Items.Add((comboBoxMath.Items.Count + 1).ToString() + ". " + comboBoxMath.Text);

            //number
            for (int i = 0; i < comboBoxMath.Items.Count; i++)
            {
                var entryParts = comboBoxMath.Items[i].ToString().Split(new char[] { '.' }, 2);
                comboBoxMath.Items[i] = (i + 1).ToString() + ". " + (entryParts.Length == 1 ? entryParts[0] : entryParts[1].Substring(1, entryParts[1].Length - 1));
            }

            if (comboBoxMath.Text == string.Empty)
            {
                try
                {
                    comboBoxMath.SelectedIndex = comboBoxMath.Items.Count - 1;
                }
                catch
                {
                }
            }

            // The file is rewritten in full on every add, one entry per line.
            var fs = new StreamWriter(mathSamplesPath);
            for (int i = 0; i < comboBoxMath.Items.Count; i++)
            {
                fs.WriteLine(comboBoxMath.Items[i].ToString());
            }
            fs.Close();
        }

        /// <summary>
        /// Skips lines containing "/ 100", and lines whose text before the first '.' ends with a
        /// space and parses as an integer.
        /// </summary>
        void ComboBoxMathLoad()
        {
            if (!File.Exists(mathSamplesPath))
            {
                ComboBoxMathSetDefaultText();
            }
            else
            {
                var fs = new StreamReader(mathSamplesPath);
                while (!fs.EndOfStream)
                {
                    var str = fs.ReadLine();
                    if (str.Contains("/ 100"))
                    {
                        continue;
                    }
                    var ss = str.Split('.');
                    if (ss.Length >= 2)
                    {
                        if (ss[0].EndsWith(" "))
                        {
                            if (int.TryParse(ss[0], out int n))
                            {
                                continue;
                            }
                        }
                    }
                    comboBoxMath.Items.Add(str);
                }
                fs.Close();

                if (comboBoxMath.Items.Count == 0)
                {
                    ComboBoxMathSetDefaultText();
                }
            }
        }

        private void comboBoxMath_Enter(object sender, EventArgs e)
        {
            comboBoxMath.BackColor = Color.Cyan;
        }

        private void comboBoxMath_Leave(object sender, EventArgs e)
        {
            comboBoxMath.BackColor = SystemColors.Window;
        }

        void TextBoxFilterSetDefaultText()
        {
            if ((comboBoxFilter.Items.Count == 0) && (textBoxFilter.Text == string.Empty))
            {
                textBoxFilter.Text = "s = ((swp(as.int16(U8 C4:Count_H + U8 C4:Count_L << 8) - 32768)) * 0.00001)";
            }
        }

        private void textBoxFilter_Enter(object sender, EventArgs e)
        {
            textBoxFilter.BackColor = Color.YellowGreen;
        }

        private void textBoxFilter_Leave(object sender, EventArgs e)
        {
            textBoxFilter.BackColor = Color.White;
        }

        /// <summary>
        /// Switches back to the recorded tab before closing. A user close with a debugger attached
        /// also hides the form, and the close is never cancelled.
        /// </summary>
        private void CANAnalyzer_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (tabControlPages.SelectedIndex != currentTabIndex)
            {
                tabControlPages.SelectedIndex = currentTabIndex;
            }

            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (Debugger.IsAttached)
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Checked drops the '-' the filter text starts with. Unchecked prefixes '-' once.
        /// </summary>
        void toolStripMenuItemMinus_Click(object sender, EventArgs e)
        {
            if (toolStripMenuItemMinus.Checked)
            {
                comboBoxFilter.Text = comboBoxFilter.Text.TrimStart('-');
            }
            else
            {
                if (!comboBoxFilter.Text.StartsWith("-"))
                {
                    comboBoxFilter.Text = '-' + comboBoxFilter.Text;
                }
            }
        }

        private void toolStripMenuItemShowHideLog_Click(object sender, EventArgs e)
        {
            ShowLog(true);
        }

        /// <summary>
        /// Exports the lines in the log box, so only what the current filter shows is written. The
        /// timestamp, channel and ID are replaced by x21ProtocolID as eight hex digits after an "X",
        /// so the length and data bytes follow it.
        /// </summary>
        private void toolStripMenuItemExportToCANHacker3_Click(object sender, EventArgs e)
        {
            saveFileDialogCanHacker3.FileName = Path.GetFileNameWithoutExtension(((ViewData)tabControlPages.SelectedTab.Tag).description) + "_certain_id";
            if (saveFileDialogCanHacker3.ShowDialog() == DialogResult.OK)
            {
                var fs = new StreamWriter(saveFileDialogCanHacker3.FileName);
                {
                    var toID = $"X{CanHacker.x21ProtocolID:X8}";
                    for (int i = 0; i < richTextBoxResult.Lines.Length; i++)
                    {
                        var t = richTextBoxResult.Lines[i];
                        var id = t.Split(' ')[2];
                        var toConvert = $"{t[0]}{id} {string.Join(" ", t.Split(' ').Skip(3))}".ToUpper();
                        fs.WriteLine(toConvert.Replace(t[0] + id, toID));
                    }
                }
                fs.Close();
            }
        }

        private void textBoxX21ProtocolID_TextChanged(object sender, EventArgs e)
        {
            // Parsed as hex without a "0x" prefix, so "7E0" gives 0x7E0. Empty or invalid text
            // gives 0, which turns off preselection in LoadItems.
            CanHacker.x21ProtocolID = uint.TryParse(textBoxX21ProtocolID.Text, NumberStyles.AllowHexSpecifier, null as IFormatProvider, out uint value) ? value : 0;
        }

        /// <summary>
        /// Field 2 of each log line is read as a 16-bit hex ID, and a line with fewer than three
        /// fields throws.
        /// </summary>
        private void toolStripMenuItemISOTPDecoder_Click(object sender, EventArgs e)
        {
            var currentItems = comboBoxFilter.SelectedItem != null ? ((ViewData)tabControlPages.SelectedTab.Tag).items : null;
            if (currentItems != null)
            {
                var ids = new List<ushort>();
                for (int i = 0; i < richTextBoxResult.Lines.Length; i++)
                {
                    ids.Add(Convert.ToUInt16(richTextBoxResult.Lines[i].Split(' ')[2], 16));
                }
                saveFileDialogXMLData.FileName = Path.GetFileNameWithoutExtension(((ViewData)tabControlPages.SelectedTab.Tag).description) + "_certain_id";
                if (saveFileDialogXMLData.ShowDialog() == DialogResult.OK)
                {
                    using (var fs = new StreamWriter(saveFileDialogXMLData.FileName))
                    {
                        fs.Write(DecodeISOTP(ids.ToArray()));
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the ID list from the log box into one 8-byte frame per output line. len counts
        /// down the bytes still to emit. The loop stops when len reaches 0, or after the frame
        /// built from the tail of ids.
        /// </summary>
        string DecodeISOTP(UInt16[] ids)
        {
            int len = 2555;
            int initialLen = len;
            int totalLen = 0;

            bool write_cmd_already = false;

            {
                uint startAddress;
                // IDs are joined as hex text, fixed substrings and then the spaces are removed. The text is padded
                // with '0' to a multiple of four characters and read back two hex characters per
                // entry, so every entry then holds 0..255. Example: a remainder of "ABC" becomes
                // "ABC0", read as {0xAB, 0xC0}.
                var hexText = Utils.UshortArrayToString(ids);
                hexText = hexText.Replace("7A6 23 ", "").Replace("7A6 ", "").Replace("FFFFFFFFFFFFFFF816", "").Replace("FFFFFFFFFFFFFFF8", "").Replace(" ", "");
                RobokitPatches.ProcessPatched(hexText, out startAddress);
                while (hexText.Length % 4 != 0)
                {
                    hexText += "0";
                }
                ids = Utils.StringToUshortArray(hexText);
            }

            // Walks the leading run of consecutive values. rangeStart ends on the last value of
            // that run and rangeEnd on the first value that breaks it. Example: {5, 6, 9, ...}
            // gives START 6 and END 9. With a fully consecutive list both end on the last value.
            var rangeStart = ids[0];
            var rangeEnd = rangeStart;
            for (int i = 1; i < ids.Length; i++)
            {
                rangeEnd = ids[i];
                if (rangeStart + 1 != rangeEnd)
                {
                    break;
                }
                rangeStart = ids[i];
            }

            var data = ids.ToList();
            {
                // Positions holding values outside rangeStart..rangeEnd are collected first
                // and removed back to front, so earlier removals don't shift the later indices.
                var outOfRange = new List<int>();
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] < rangeStart || data[i] > rangeEnd)
                    {
                        outOfRange.Add(i);
                    }
                }
                for (int i = outOfRange.Count - 1; i >= 0; i--)
                {
                    data.RemoveAt(outOfRange[i]);
                }
            }
            // Repeats until a full pass neither removes an adjacent duplicate nor inserts a value.
            while (true)
            {
                var changed = false;
                for (int i = data.Count - 2; i >= 0; i--)
                {
                    if (data[i] == data[i + 1])
                    {
                        data.RemoveAt(i + 1);
                        changed = true;
                    }
                }
                for (int i = data.Count - 2; i >= 0; i--)
                {
                    if (data[i] >= data[i + 1] - 1)
                    {
                        continue;
                    }
                    if (data[i] - 1 < rangeStart)
                    {
                        continue;
                    }
                    if (data[i + 1] + 1 > rangeEnd)
                    {
                        continue;
                    }
                    data.Insert(i + 1, (ushort)(data[i + 1] + 1));
                    changed = true;
                }
                if (!changed)
                {
                    break;
                }
            }
            for (int i = data.Count - 2; i >= 0; i--)
            {
                if (data[i] == data[i + 1] - 1)
                {
                    continue;
                }
                while (true)
                {
                    if (++data[i] >= data[i + 1])
                    {
                        break;
                    }
                    while (true)
                    {
                        if (data[i] >= data[i + 1])
                        {
                            break;
                        }
                        if (data[i] < rangeStart || data[i] > rangeEnd)
                        {
                            continue;
                        }
                        int p = 0, p1 = i + 1, p2;
                        while (p <= data[i] - rangeStart)
                        {
                            p2 = p;
                            if (data[p1] == rangeEnd)
                            {
                                p1 = i + 1 - 1;
                            }
                            else
                            {
                                p1++;
                                p = p1;
                            }
                            if (p1 - p + 1 > 2)
                            {
                                if (p2 == 0)
                                {
                                    data.Insert(i + 1, rangeEnd);
                                }
                                else
                                {
                                    data.Insert(i + 1, data[p2]);
                                }
                            }
                        }
                    }
                }
            }

            var sb = new StringBuilder();

            totalLen = data.Count;
            int line1 = 0;
            int line = 0;
            while (true)
            {
                //https://en.wikipedia.org/wiki/ISO_15765-2

                if (len == 0)
                {
                    break;
                }

                bool isLastFrame = false;
                {
                    // If any of the next eight positions from line would pass rangeEnd, the list
                    // is rebuilt from the tail of ids with a fixed first entry. line restarts at 0
                    // and this frame is the last one written.
                    for (int i = 0; i < 8; i++)
                    {
                        if (data[line] + i + 1 > rangeEnd)
                        {
                            int dataLen = (data.Count - 1) - line - 1 + 1;
                            data.Clear();
                            for (int j = 0; j < dataLen; j++)
                            {
                                if (j == 0)
                                {
                                    data.Add(0x0210); //filled
                                }
                                else
                                {
                                    data.Add(ids[ids.Length - dataLen + j]);
                                }
                            }

                            line1 = 0;
                            line = 0;

                            isLastFrame = true;
                            break;
                        }
                    }
                }

                //if higher changed to lower need to send 0 first byte
                var type = ((data[line + 4] & 0xF0) >> 4);
                if (len == initialLen) //first pack
                {
                    if (type == 0x0) //specialized pack
                    {
                        type = 0x1; //first pack in a sequence
                    }
                }
                //if lower changed to higher need send 0 + 1 first bytes with first pack in a sequence
                switch (type)
                {
                    case 0x1:
                        {
                            {
                                len = totalLen;
                            }
                            break;
                        }
                    case 0x2:
                        {
                            switch (write_cmd_already)
                            {
                                case false:
                                    {
                                        type = 0x1; //first pack in a sequence
                                        len = totalLen;
                                        break;
                                    }
                                case true:
                                    {
                                        if (write_cmd_already && initialLen > 8)
                                        {
                                            line1 = line;
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                }

                var packet = new byte[8];
                {
                    // The high nibble of packet[0] is type. For type 1 the low nibble carries bits
                    // 8..11 of len and packet[1] carries the low 8 bits. Example: len 0x123 gives
                    // 0x11 0x23.
                    var typeNibble = (byte)(type << 4);
                    switch (type)
                    {
                        case 0x0:
                        case 0x2:
                            {
                                packet[0] = (byte)(((type == 0x0) ? data[line + 5] & 0x0F : 0) | typeNibble);
                                break;
                            }
                        case 0x1:
                            {
                                packet[0] = (byte)(((len >> 8) & 0x0F) | typeNibble);
                                break;
                            }
                        default:
                            return "";
                    }
                }

                switch (type)
                {
                    case 0x1:
                        {
                            //move line1 to last 3 bytes
                            data[line1 + 6 + 2 - 2] = data[line + 6 + 2 - 0];
                            data[line1 + 7 + 2 - 2] = data[line + 7 + 2 - 0];
                            data[line1 + 8 + 2 - 2] = data[line + 8 + 2 - 0];
                            break;
                        }
                }

                switch (type)
                {
                    case 0x1:
                        {
                            packet[1] = (byte)(len & 0xFF);
                            packet[2] = (byte)((type == 0x1) ? data[line1 + 4 + 2 - 2] : data[line + 4 + 2 - 0]);
                            packet[3] = (byte)((type == 0x1) ? data[line1 + 5 + 2 - 2] : data[line + 5 + 2 - 0]);
                            packet[4] = (byte)((type == 0x1) ? data[line1 + 6 + 2 - 2] : data[line + 6 + 2 - 0]);
                            packet[5] = (byte)(((type == 0x1) ? data[line1 + 7 + 2 - 2] : data[line + 7 + 2 - 0]) & 0xFF);
                            packet[6] = (byte)(((type == 0x1) ? data[line1 + 8 + 2 - 2] : data[line + 8 + 2 - 0]) & 0xFF);
                            packet[7] = (byte)(((type == 0x1) ? data[line1 + 9 + 2 - 2] : data[line + 9 + 2 - 0]) & 0xFF);
                            break;
                        }
                    case 0x0:
                    case 0x2:
                        {
                            packet[1] = (byte)((type == 0x0) ? Math.Min(8, len) : data[line + 5] >> 4);
                            if (initialLen > 8)
                            {
                                packet[2] = (byte)Math.Min(7, len);
                            }
                            packet[(initialLen <= 8) ? 2 : 3] = (byte)((type == 0x0) ? data[line + 6 + 2 - 0] : data[line + 4 + 2 - 0]);
                            packet[(initialLen <= 8) ? 3 : 4] = (byte)((type == 0x0) ? data[line + 7 + 2 - 0] : data[line + 5 + 2 - 0]);
                            packet[(initialLen <= 8) ? 4 : 5] = (byte)((type == 0x0) ? data[line + 8 + 2 - 0] : data[line + 6 + 2 - 0]);
                            packet[(initialLen <= 8) ? 5 : 6] = (byte)(((type == 0x0) ? data[line + 9 + 2 - 0] : data[line + 7 + 2 - 0]) & 0xFF);
                            packet[(initialLen <= 8) ? 6 : 7] = (byte)(((type == 0x0) ? data[line + 10 + 2 - 0] : data[line + 8 + 2 - 0]) & 0xFF);
                            packet[(initialLen <= 8) ? 7 : 7] = (byte)(((type == 0x0) ? data[line + 11 + 2 - 0] : data[line + 9 + 2 - 0]) & 0xFF);
                            break;
                        }

                    default:
                        return "";
                }

                if (type == 0x0 || type == 0x2)
                {
                    switch (ids[line + 1] >> 8)
                    {
                        case 0x2E:
                        case 0x3B:
                            {
                                if (initialLen < 8)
                                {
                                    packet[4] = 0xFF;
                                    packet[5] = 0xFF;
                                    packet[6] = 0xFF;
                                    packet[7] = 0xFF;
                                }
                                break;
                            }
                    }
                }

                {
                    // The CAN ID is decided by overriding checks in order. The two-entry match on
                    // line+3 and line+4 runs last and wins over all earlier choices.
                    var canID = write_cmd_already ? 0x7A6 : CanHacker.x21ProtocolID;

                    if (type == 0x1) //first pack in a sequence
                    {
                        canID = 0x7A5;
                    }
                    if (type == 0x0) //specialized pack
                    {
                        canID = 0x7A5;
                    }

                    switch (ids[line + 3] & 0xF0)
                    {
                        case 0x20:
                            {
                                canID = 0x7A4;
                                break;
                            }
                    }

                    switch (ids[line + 1] >> 8)
                    {
                        case 0x2E:
                        case 0x3B:
                            {
                                if (ids[line + 1] >> 8 == 0x2E)
                                {
                                    canID = 0x7A5;
                                }
                                break;
                            }
                    }

                    switch ((ids[line + 3] << 8) | ids[line + 4])
                    {
                        case 0x2E41:
                        case 0x2E13:
                        case 0x2E61:
                        case 0x2E62:
                        case 0x3B43:
                        case 0xAAAA:
                            {
                                canID = 0x6A8;
                                break;
                            }
                    }

                    // Each output line is the ID in at least three hex digits, then eight
                    // space-separated bytes. Example: ID 0x123 with bytes 01..08 prints "123 01 02
                    // 03 04 05 06 07 08".
                    sb.Append($"{canID:X3} ");
                    for (int i = 0; i < 8; i++)
                    {
                        sb.Append($"{(i > 0 ? " " : "")}{packet[i]:X2}");
                    }
                    sb.AppendLine();

                    line1 = line;

                    if (isLastFrame)
                    {
                        break;
                    }

                    switch (type)
                    {
                        case 0x1:
                            {
                                switch (totalLen > 8)
                                {
                                    case true:
                                        {
                                            len -= 6;
                                            break;
                                        }
                                    case false:
                                        {
                                            len -= totalLen;
                                            if (write_cmd_already) //firmware used (0x2E 0x77 0x02)
                                            {
                                                line1 += 2;
                                                write_cmd_already = true;
                                            }
                                            break;
                                        }
                                }
                                break;
                            }
                        case 0x0:
                        case 0x2:
                            {
                                write_cmd_already = true;
                                {
                                    len -= Math.Min(len, 8);
                                }
                                break;
                            }
                    }

                    // Each frame consumes eight list entries, matching the eight-position
                    // look-ahead above.
                    line += 8;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Text is fixed at construction, so later changes to ID or Count don't show. Example: ID
        /// 0x7E8 with count 42 shows "7E8 x42", the prefix Ctrl+I/Ctrl+U match on.
        /// </summary>
        public class ComboBoxIDItem
        {
            private string idStr;

            public uint ID { get; set; }

            public uint Count { get; set; }

            public ComboBoxIDItem(uint id, uint count)
            {
                ID = id;
                Count = count;
                idStr = ID.ToString("X") + " x" + Count.ToString();
            }

            public override string ToString()
            {
                return idStr;
            }
        }

        /// <summary>
        /// skip removes a row from counting, filtering and diffs. "#" rows have skip set and null
        /// data.
        /// </summary>
        private class Row
        {
            public double timestamp;
            public byte chIndex;
            public UInt32 id;
            public int length;
            public byte[] data;
            public bool skip;
        }

        /// <summary>
        /// Per-tab state kept in TabPage.Tag. selectedByteSelectors has exactly eight entries, one
        /// per byte box.
        /// </summary>
        class ViewData
        {
            public string description = "";
            public List<ComboBoxIDItem> ids = new List<ComboBoxIDItem>();
            public int currentIDIndex = 0;
            public bool useRealTime;
            public bool[] selectedByteSelectors = new bool[8];
            public int byteSelectorIndex;
            public bool useMath;
            public string mathExpr;
            public List<Row> items = new List<Row>();
            public string logStr = "";
            public bool showLog = true;
        }

        /// <summary>
        /// A struct, so assignment copies the references. lines and values stay null until a row
        /// passes the filter.
        /// </summary>
        private struct FilterResult
        {
            public List<string> lines;
            public double[] timestamp;
            public int packetLength;
            public List<double[]> values;
            public double[] mathValues;
        }
    }
}
