using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

namespace MelreLor.Tests
{
    /// <summary>
    /// Each test gets a new instance, so each gets its own temp directory, working directory and
    /// XDG variables; Dispose puts the process state back.
    /// </summary>
    public class CANAnalyzerTests : IDisposable
    {
        /// <summary>
        /// The "#" line is not a frame, and the 7E8 frame is out of time order. ID 100 has three
        /// frames: the second changes the last two bytes and the third changes the first byte.
        /// </summary>
        const string Log = "# test log\n0.5 0 100 3 01 02 03\n0.125 0 7E8 2 0A 0B\n1.5 0 100 3 01 05 06\n2.25 0 100 3 02 05 06\n";
        /// <summary>
        /// A GUID in the name keeps tests from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "melrelor-can-" + Guid.NewGuid().ToString("N"));
        readonly string oldDir = Environment.CurrentDirectory;
        readonly List<CANAnalyzer> forms = new List<CANAnalyzer>();
        /// <summary>
        /// Saved so Dispose can put back the caller's values, which may be null.
        /// </summary>
        readonly string[] xdg = { Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("XDG_DATA_HOME") };

        public CANAnalyzerTests()
        {
            Directory.CreateDirectory(dir);
            // Relative log and settings files land in the temp directory.
            Environment.CurrentDirectory = dir;
            // mathSamples.txt lives under Application.UserAppDataPath: keep it in the temp directory.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }

        public void Dispose()
        {
            // Forms are disposed and the working directory restored before the delete. A directory
            // in use as the current one can't be deleted on Windows.
            forms.ForEach(x => x.Dispose());
            Environment.CurrentDirectory = oldDir;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg[0]);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg[1]);
            Directory.Delete(dir, true);
        }

        CANAnalyzer Open()
        {
            var form = new CANAnalyzer();
            forms.Add(form);
            // Show plus DoEvents lets the form's load handlers run before the test touches its
            // controls.
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Reads a private designer field by name. If the field is renamed, GetField returns null
        /// and the test fails with a NullReferenceException.
        /// </summary>
        static T Get<T>(CANAnalyzer form, string name) =>
            (T)typeof(CANAnalyzer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Invokes a private handler directly. Exceptions come back wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(CANAnalyzer form, string name, params object[] args) =>
            typeof(CANAnalyzer).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        static string[] Ids(CANAnalyzer form) => Get<ComboBox>(form, "comboBoxFilter").Items.Cast<object>().Select(x => x.ToString()).ToArray();

        /// <summary>
        /// Blank lines, such as the one after the last row, are dropped.
        /// </summary>
        static string[] LogLines(CANAnalyzer form) => Get<RichTextBox>(form, "richTextBoxResult").Lines.Where(x => x.Length > 0).ToArray();

        /// <summary>
        /// The .xmldata layout is a uint32 frame count in machine byte order, then one serialized
        /// Item per frame. Data is copied into an eight-byte array, so more than eight bytes
        /// throws.
        /// </summary>
        static byte[] XmlData(params (double ts, uint id, byte[] data)[] frames)
        {
            var items = frames.Select(f =>
            {
                var item = new SerializedLog.Item { timestamp = f.ts, id = f.id, length = (uint)f.data.Length, data = new byte[8] };
                f.data.CopyTo(item.data, 0);
                return Utils.StructToData(item);
            });
            return BitConverter.GetBytes((uint)frames.Length).Concat(items.SelectMany(x => x)).ToArray();
        }

        [Fact]
        public void TextLogListsIdsWithCountsAndShowsTheFirstIdsFrames()
        {
            var form = Open();
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // ru-RU uses a comma as decimal separator. The expected "0.5" and "0.125" show that
            // timestamps are parsed and printed with a dot whatever the culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                form.LoadData("test.can", Log.Split('\n'));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // The list gives each ID with its frame count, and the first listed ID's frames are
            // shown in file order.
            Assert.Equal(new[] { "100 x3", "7E8 x1" }, Ids(form));
            Assert.Equal(new[] { "0.5 0 100 3 01 02 03", "1.5 0 100 3 01 05 06", "2.25 0 100 3 02 05 06" }, LogLines(form));
        }

        [Fact]
        public void XmlDataLogLoadsPlainAndCompressed()
        {
            var data = XmlData((0.25, 0x7E8, new byte[] { 2, 0x10, 3 }), (0.5, 0x100, new byte[] { 1 }), (0.75, 0x7E8, new byte[] { 2, 0x50, 1 }));
            // The "BAZ1" prefix marks a zlib-compressed body.
            var compressed = System.Text.Encoding.ASCII.GetBytes("BAZ1").Concat(Ionic.Zlib.ZlibStream.CompressBuffer(data)).ToArray();

            foreach (var file in new[] { data, compressed })
            {
                var form = Open();
                // This is a static shared by every form. With it set to 7E8, the 7E8 frames are
                // shown although 100 is listed first. It is reset to 0 so later tests don't see
                // it.
                CanHacker.x21ProtocolID = 0x7E8;
                form.LoadData("test.xmldata", file);
                CanHacker.x21ProtocolID = 0;

                Assert.Equal(new[] { "100 x1", "7E8 x2" }, Ids(form));
                // .xmldata rows always show all eight data bytes with length 8, so the three sent
                // bytes are padded with zeros.
                Assert.Equal(new[] { "0.25 0 7E8 8 02 10 03 00 00 00 00 00", "0.75 0 7E8 8 02 50 01 00 00 00 00 00" }, LogLines(form));
            }
        }

        [Fact]
        public void LoggerStorageExportOpensFromFile()
        {
            var storage = new LoggerStorage();
            bool lin1 = false, lin2 = false, can = false;
            // CAN items at 1 s and 7 s (shown from the first, 0 and 6), ID 0x123; the LIN item between
            // them is not a CAN frame. .xmldata rows carry all eight data bytes.
            storage.AddData(new byte[] { 0, 3, 0x40, 0x42, 0x0F, 0, 6, 0x23, 0x01, 0, 0, 0xAA, 0xBB,
                                         2, 0x40, 0x42, 0x0F, 0, 2, 0, 0x55 }, ref lin1, ref lin2, ref can);
            storage.AddData(new byte[] { 0, 3, 0xC0, 0xCF, 0x6A, 0, 6, 0x23, 0x01, 0, 0, 0xCC, 0xDD, 0 }, ref lin1, ref lin2, ref can);
            string file = Path.Combine(dir, "capture.dat");
            // The exported file must read back to the same view as the storage in memory.
            storage.ExportToFile(file);

            var form = Open();
            foreach (LoggerStorage log in new[] { storage, LoggerStorage.FromFile(file) })
            {
                form.LoadData(file, log);
                Assert.Equal(new[] { "123 x2" }, Ids(form));
                Assert.Equal(new[] { "0 0 123 8 AA BB 00 00 00 00 00 00", "6 0 123 8 CC DD 00 00 00 00 00 00" }, LogLines(form));
            }

            // A file that is not a log gives null rather than an exception.
            File.WriteAllText(file, "not a log");
            Assert.Null(LoggerStorage.FromFile(file));
        }

        [Fact]
        public void LoaderDropsBadRowsAndLoadsNothingFromShortOrTruncatedData()
        {
            var form = Open();
            // "ZZ" is not hex and the second row has no length or data, so both rows are dropped.
            // ID 100 gets no entry at all.
            form.LoadData("bad.can", new[] { "0.1 0 100 2 01 ZZ", "0.2 0 100", "0.3 0 200 1 07" });
            Assert.Equal(new[] { "200 x1" }, Ids(form));

            var truncated = XmlData((0.25, 0x7E8, new byte[] { 1 }), (0.5, 0x7E8, new byte[] { 2 }));
            // The count now claims three frames where only two follow.
            BitConverter.GetBytes(3u).CopyTo(truncated, 0);
            // Three bytes are too few for the uint32 count. Neither this load nor the truncated
            // one changes the view: the earlier log stays shown.
            form.LoadData("short.xmldata", new byte[] { 1, 0, 0 });
            form.LoadData("truncated.xmldata", truncated);
            Assert.Equal(new[] { "200 x1" }, Ids(form));
            Assert.Equal(new[] { "0.3 0 200 1 07" }, LogLines(form));
        }

        [Fact]
        public void ChoosingAnIdShowsItsFramesAndOneCurvePerByte()
        {
            var form = Open();
            form.LoadData("test.can", Log.Split('\n'));
            var filter = Get<ComboBox>(form, "comboBoxFilter");

            // Index 1 is 7E8, which has one frame of two bytes.
            filter.SelectedIndex = 1;
            Assert.Equal(new[] { "0.125 0 7E8 2 0A 0B" }, LogLines(form));
            var pane = Get<ZedGraphControl>(form, "zedGraphControlResult").GraphPane;
            Assert.Equal(2, pane.CurveList.Count);
            // The second byte 0x0B plots as 11.
            Assert.Equal(11, pane.CurveList[1].Points[0].Y);
            var tooltip = Call(form, "zedGraphControlResult_PointValueEvent", null, pane, pane.CurveList[1], 0);
            Assert.Equal("var #2[1]\nX: 0.125\nY: 11", tooltip);

            var ctrlU = new KeyEventArgs(Keys.Control | Keys.U);
            Call(form, "comboBoxFilter_KeyDown", filter, ctrlU);
            Assert.Equal("100 x3", filter.SelectedItem.ToString());
            Assert.True(ctrlU.SuppressKeyPress);
            Assert.Equal(3, pane.CurveList.Count);
            Call(form, "comboBoxFilter_KeyDown", filter, new KeyEventArgs(Keys.Control | Keys.I));
            Assert.Equal("7E8 x1", filter.SelectedItem.ToString());
        }

        [Fact]
        public void OnlyValueChangesAndB7PairModeChangeTheShownFrames()
        {
            var form = Open();
            form.LoadData("test.can", Log.Split('\n'));

            // Only the 0.5 s and 2.25 s frames stay. The 1.5 s frame is hidden although its last
            // two bytes differ from the first frame's.
            Get<CheckBox>(form, "checkBoxOnlyValueChanges").Checked = true;
            Assert.Equal(new[] { "0.5 0 100 3 01 02 03", "2.25 0 100 3 02 05 06" }, LogLines(form));

            Get<CheckBox>(form, "checkBoxOnlyValueChanges").Checked = false;
            // Pair mode pads the three-byte frames with a 00 so the bytes form pairs.
            Get<CheckBox>(form, "checkBoxB7").Checked = true;
            Assert.Equal(new[] { "0.5 0 100 3 01 02 03 00", "1.5 0 100 3 01 05 06 00", "2.25 0 100 3 02 05 06 00" }, LogLines(form));

            // Each pair of a 4-byte frame plots its scaled int16: 01 02 → 0x8102 × 0.00001, 03 04 → 0x8304 × 0.00001.
            form.LoadData("pairs.can", new[] { "0.5 0 100 4 01 02 03 04" });
            Get<CheckBox>(form, "checkBoxB7").Checked = true;
            var pane = Get<ZedGraphControl>(form, "zedGraphControlResult").GraphPane;
            // 0x8102 = 33026 gives 0.33026, and 0x8304 = 33540 gives 0.3354. The second curve of
            // each pair stays 0.
            Assert.Equal(new[] { 0.33026, 0, 0.3354, 0 }, pane.CurveList.Select(c => Math.Round(c.Points[0].Y, 5)));
        }

        [Fact]
        public void EachTabKeepsItsOwnLogAndTabsAddAndClose()
        {
            var form = Open();
            var tabs = Get<TabControl>(form, "tabControlPages");
            form.LoadData("first.can", Log.Split('\n'));

            // A left double-click on the tab strip adds a fifth tab and selects it, empty.
            Call(form, "tabControlPages_MouseDown", tabs, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.Equal(5, tabs.TabCount);
            Assert.Equal(4, tabs.SelectedIndex);
            Assert.Empty(LogLines(form));
            form.LoadData("second.can", new[] { "0.5 1 55 1 09" });
            Assert.Equal(new[] { "0.5 1 55 1 09" }, LogLines(form));

            // Switching back shows the first tab's log again.
            tabs.SelectedIndex = 0;
            Assert.Equal(3, LogLines(form).Length);
            Assert.Equal("0.5 0 100 3 01 02 03", LogLines(form)[0]);
            tabs.SelectedIndex = 4;
            Assert.Equal(new[] { "0.5 1 55 1 09" }, LogLines(form));

            // A right double-click closes the selected tab.
            Call(form, "tabControlPages_MouseDown", tabs, new MouseEventArgs(MouseButtons.Right, 2, 0, 0, 0));
            Assert.Equal(4, tabs.TabCount);
        }

        [Fact]
        public void MathSampleIsSavedAndLoadedNextTime()
        {
            var form = Open();
            var math = Get<ComboBox>(form, "comboBoxMath");
            math.Text = "x2[3]*0.5";
            Call(form, "buttonComboBoxMathAdd_Click", null, EventArgs.Empty);

            // Samples are saved with a running number.
            Assert.Equal(new[] { "1. x2[3]*0.5" }, File.ReadAllLines(Path.Combine(Application.UserAppDataPath, "mathSamples.txt")));
            Assert.StartsWith(dir, Application.UserAppDataPath);
            // A new form reads the saved samples into its list.
            Assert.Equal(new object[] { "1. x2[3]*0.5" }, Get<ComboBox>(Open(), "comboBoxMath").Items.Cast<object>());
        }

        [Fact]
        public void ShowHideLogTogglesTheLogBox()
        {
            var form = Open();
            var log = Get<RichTextBox>(form, "richTextBoxResult");
            var item = Get<ToolStripMenuItem>(form, "toolStripMenuItemShowHideLog");
            Assert.True(log.Visible);

            item.PerformClick();
            Assert.False(log.Visible);
            // The item's text names the next action.
            Assert.Equal("Show Log", item.Text);
            item.PerformClick();
            Assert.True(log.Visible);
            Assert.Equal("Hide Log", item.Text);
        }

        [Fact]
        public void ExportToCanHacker3WritesTheShownFramesWithTheProtocolId()
        {
            var form = Open();
            form.LoadData(Path.Combine(dir, "trace.can"), Log.Split('\n'));
            // Rows are written with this ID, not the frames' own ID 100.
            Get<TextBox>(form, "textBoxX21ProtocolID").Text = "7E0";
            Get<SaveFileDialog>(form, "saveFileDialogCanHacker3").InitialDirectory = dir;

            // The save dialog is modal: a timer accepts it with the file name the export proposes.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // The modal dialog is found as the other visible open form. Its accept button
                // saves under the proposed name, which is built from the log's file name.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != form && x.Visible);
                if (dialog != null)
                {
                    timer.Stop();
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            Get<ToolStripMenuItem>(form, "toolStripMenuItemExportToCANHacker3").PerformClick();
            // Cleared so the box holds no value after the test.
            Get<TextBox>(form, "textBoxX21ProtocolID").Text = "";

            var file = Directory.GetFiles(dir, "trace_certain_id*").Single();
            Assert.Equal(new[] { "X000007E0 3 01 02 03", "X000007E0 3 01 05 06", "X000007E0 3 02 05 06" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MinusAddsAndDropsADashBeforeTheFilterText()
        {
            var form = Open();
            var minus = Get<ToolStripMenuItem>(form, "toolStripMenuItemMinus");
            minus.PerformClick();
            // Loading sets the filter text afresh, so the next click adds the dash.
            form.LoadData("test.can", Log.Split('\n'));

            minus.PerformClick();
            Assert.Equal("-100 x3", Get<ComboBox>(form, "comboBoxFilter").Text);
            minus.PerformClick();
            Assert.Equal("100 x3", Get<ComboBox>(form, "comboBoxFilter").Text);
        }

        [Fact]
        public void IntelHexRecordsOfAPatchedTextAreReadWithBigEndianAddresses()
        {
            // The first line is no record. The data record carries four bytes at address bytes 01
            // 00, read big-endian as 0x0100. The type 01 record ends the file.
            var bytes = RobokitPatches.ProcessPatched("7E8 7E8\n:0401000001020304F2\n:00000001FF", out uint startAddress);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes);
            Assert.Equal(0x0100u, startAddress);
        }
    }
}
