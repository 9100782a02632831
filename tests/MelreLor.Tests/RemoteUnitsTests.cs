using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// Remote units through the remote-device stand-in (stubs/remote_server.py): the batch window
    /// and the main window's WEB provider.
    /// </summary>
    public class RemoteUnitsTests : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        // U1 has an old bootloader and firmware, U2 is current, U3 has an old bootloader and fails every update.
        const string Data = @"{""firmware"": ""3.2"", ""bootloader"": ""1.4"", ""accounts"": [{""login"": ""fleet"", ""password"": ""secret"", ""id"": ""1234567"", ""units"": [
            {""serial"": ""X21TM-000101"", ""name"": ""Truck 1"", ""firmware"": ""3.1"", ""bootloader"": ""1.3"", ""settingsType"": 3, ""state"": ""Online""},
            {""serial"": ""X21NG-000202"", ""name"": ""Truck 2"", ""firmware"": ""3.2"", ""bootloader"": ""1.4"", ""settingsType"": 2, ""state"": ""Online""},
            {""serial"": ""X21TM-000303"", ""name"": ""Truck 3"", ""firmware"": ""3.0"", ""bootloader"": ""1.3"", ""settingsType"": 3, ""state"": ""Online"", ""fail"": true}]}]}";
        readonly string dir = Path.Combine(Path.GetTempPath(), "melrelor-remote-" + Guid.NewGuid().ToString("N"));
        readonly int port;
        readonly Process server;
        FormMain main;

        public RemoteUnitsTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "units.json"), Data);
            // Port 0 makes the OS pick a free loopback port. The listener is stopped at once so
            // the Python server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppContext.BaseDirectory;
            // Walks up from the test binary's folder to the first directory holding "stubs". If
            // none exists, GetDirectoryName ends at null and Path.Combine throws, so this cannot
            // loop forever.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The script path is relative, so the working directory must be the folder found
            // above.
            server = Process.Start(new ProcessStartInfo("python3", $"stubs/remote_server.py --port {port} --step 50 --data {dir}/units.json") { WorkingDirectory = root, UseShellExecute = false });
            // The tests start only once the server accepts a connection.
            Pump(() =>
            {
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            });
        }

        public void Dispose()
        {
            // A test may have killed the server already, and Kill on an exited process throws.
            if (!server.HasExited)
                server.Kill();
            main?.Close();
            // Drops the account and port the main-window test put into the shared settings in
            // memory.
            Properties.Settings.Default.Reload();
        }

        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, Private).GetValue(form);
        }

        static string[] Rows(MassOperations form)
        {
            // Each row reads as its serial, a space, then the progress column, e.g. "X21TM-000303
            // error 50%".
            return Field<ListViewNF>(form, "listViewNFObjects").Items.Cast<ListViewItem>().Select(x => x.Tag + " " + x.SubItems[3].Text).ToArray();
        }

        /// <summary>
        /// Column 4 is the firmware box and column 5 the settings box, as these tests use them.
        /// </summary>
        static CheckBox Check(MassOperations form, string key, int column)
        {
            var list = Field<ListViewNF>(form, "listViewNFObjects");
            return (CheckBox)list.GetEmbeddedControls(column, list.Items.Cast<ListViewItem>().Single(x => (string)x.Tag == key).Index).Single();
        }

        MassOperations Open(string password)
        {
            // The account id must match the one in units.json, or no unit is listed.
            var form = new MassOperations("127.0.0.1", port, "fleet", password, "1234567");
            form.Show();
            return form;
        }

        [Fact]
        public void BatchWindowRunsEachUnitsUpdateAndShowsItsOutcome()
        {
            var form = Open("secret");
            string first = Path.Combine(dir, "first.json"), second = Path.Combine(dir, "second.json");
            // The list files come in two shapes, wrapped in "object" or a flat serial map. Both
            // are added in file order.
            File.WriteAllText(first, @"{""object"": {""X21TM-000101"": 1}}");
            File.WriteAllText(second, @"{""X21NG-000202"": 2}");
            Clipboard.SetDataObject(new DataObject(DataFormats.FileDrop, new[] { first, second }));
            Field<Button>(form, "buttonAddObjects").PerformClick();
            // Only the first two are checked here, since the third unit arrives later from the
            // server.
            Assert.Equal(new[] { "X21TM-000101", "X21NG-000202" }, Rows(form).Take(2).Select(x => x.Split(' ')[0]));

            var devices = Field<Dictionary<string, Device>>(form, "devices");
            // A null value means the serial is listed but its device has not arrived yet.
            Assert.True(Pump(() => devices.Count == 3 && devices.Values.All(x => x != null)));
            Assert.Equal(new[] { "X21TM-000101 0%", "X21NG-000202 0%", "X21TM-000303 0%" }, Rows(form));
            Check(form, "X21NG-000202", 4).Checked = false;
            Check(form, "X21NG-000202", 5).Checked = true;

            Field<Button>(form, "buttonStartExecution").PerformClick();
            // Answers the next two message boxes with OK and collects their captions.
            var captions = AccountRegistrationTests.AnswerMessageBoxes(DialogResult.OK, DialogResult.OK);
            // Closing during a run leaves the window alive. Only the second Close, after the run,
            // disposes it.
            form.Close();
            Assert.False(form.IsDisposed);
            // The server moves progress in steps, so the whole run needs a long wait.
            Assert.True(Pump(() => captions.Count == 2, 30000));
            // One error box for U3 comes first, then the closing information box.
            Assert.Equal(new[] { "Ошибка", "Information" }, captions);
            // U1: bootloader, then firmware (its new version shown); U2: settings; U3: failed.
            Assert.Equal(new[] { "X21TM-000101 100%", "X21NG-000202 100%", "X21TM-000303 error 50%" }, Rows(form));
            // The firmware text changes only after the unit reports its new version, so it is
            // polled.
            Assert.True(Pump(() => Field<ListViewNF>(form, "listViewNFObjects").Items[0].SubItems[1].Text.EndsWith("Firmware=3.2")));
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void TimerQueuesTheBootloaderBeforeTheFirmwareAndOneJobPerUnit()
        {
            var form = Open("secret");
            var devices = Field<Dictionary<string, Device>>(form, "devices");
            Assert.True(Pump(() => devices.Count == 3 && devices.Values.All(x => x != null)));
            Device unit = devices["X21TM-000101"];
            Check(form, "X21TM-000101", 5).Checked = true;
            foreach (string key in new[] { "X21NG-000202", "X21TM-000303" })
                Check(form, key, 4).Checked = false;

            // Calls the timer handler directly, so each scheduling step is a single deterministic
            // tick.
            form.GetType().GetMethod("timerCheckTasks_Tick", Private).Invoke(form, new object[] { null, null });
            Assert.Equal(DeviceTask.Mode.Execution, unit.Tasks["BootloaderUpdate"].mode);
            Assert.Equal(DeviceTask.TaskState.WaitForTrigger, unit.Tasks["FirmwareUpdate"].State);
            Assert.Equal(DeviceTask.TaskState.WaitForTrigger, unit.Tasks["SettingsUpdate"].State);

            // A finished task is removed from the unit's task list, and only then does the next
            // tick start the firmware.
            Assert.True(Pump(() => !unit.Tasks.Keys.Contains("BootloaderUpdate")));
            form.GetType().GetMethod("timerCheckTasks_Tick", Private).Invoke(form, new object[] { null, null });
            Assert.Equal(DeviceTask.Mode.Execution, unit.Tasks["FirmwareUpdate"].mode);
            Assert.Equal(DeviceTask.TaskState.WaitForTrigger, unit.Tasks["SettingsUpdate"].State);
            // The firmware task ends and is back, waiting, as the server lists it still.
            Assert.True(Pump(() => unit.Tasks.Count(x => x.Description == "FirmwareUpdate") == 1 && unit.Tasks["FirmwareUpdate"].State == DeviceTask.TaskState.WaitForTrigger));
            form.Close();
        }

        [Fact]
        public void ASecondRunInTheSameWindowRunsTheChosenUpdatesAgain()
        {
            var form = Open("secret");
            var devices = Field<Dictionary<string, Device>>(form, "devices");
            Assert.True(Pump(() => devices.Count == 3 && devices.Values.All(x => x != null)));
            var outcomes = new List<string>();
            Field<Dictionary<DeviceProvider, string>>(form, "providers").Keys.Single().OnChangeTaskProgress += (task, progress, message, error) =>
            {
                if (progress == 100 || error)
                    outcomes.Add(task.Device.Serial + " " + task.Description + " " + progress);
            };
            Check(form, "X21TM-000101", 4).Checked = false;
            Check(form, "X21NG-000202", 4).Checked = false;
            foreach (int run in new[] { 1, 2 })
            {
                // The boxes are set before each run, so the second run does not rely on what the
                // first left in them.
                Check(form, "X21NG-000202", 5).Checked = true;
                Check(form, "X21TM-000303", 4).Checked = true;
                Field<Button>(form, "buttonStartExecution").PerformClick();
                var captions = AccountRegistrationTests.AnswerMessageBoxes(DialogResult.OK);
                Assert.True(Pump(() => captions.Count == 1, 30000));
                Assert.Equal("Information", captions[0]);
            }
            // Each run gives the same three outcomes. U3 tries the bootloader then the firmware,
            // and both end in error at -50.
            Assert.Equal(Enumerable.Repeat(new[] { "X21NG-000202 SettingsUpdate 100", "X21TM-000303 BootloaderUpdate -50", "X21TM-000303 FirmwareUpdate -50" }, 2).SelectMany(x => x), outcomes);
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void StartAfterTheServerIsGoneEndsTheRunAndTheWindowCloses()
        {
            var form = Open("secret");
            var devices = Field<Dictionary<string, Device>>(form, "devices");
            Assert.True(Pump(() => devices.Count == 3 && devices.Values.All(x => x != null)));
            // U1 for its settings only, U2 and U3 with the firmware box as it comes.
            Check(form, "X21TM-000101", 4).Checked = false;
            Check(form, "X21TM-000101", 5).Checked = true;
            // With the server gone, every row must first show the lost state before Start is
            // tried.
            server.Kill();
            Assert.True(Pump(() => Rows(form).All(x => x.EndsWith("Пропал"))));

            var captions = AccountRegistrationTests.AnswerMessageBoxes(DialogResult.OK);
            // A run with no reachable unit still ends with the single information box.
            Field<Button>(form, "buttonStartExecution").PerformClick();
            Assert.True(Pump(() => captions.Count == 1));
            Assert.Equal("Information", captions[0]);
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AWrongPasswordStopsTheProviderAndNoUnitArrives()
        {
            var form = Open("wrong");
            var providers = Field<Dictionary<DeviceProvider, string>>(form, "providers");
            // A refused login removes the provider from the window's providers.
            Assert.True(Pump(() => providers.Count == 0));
            Assert.Empty(Rows(form));
            form.Close();
        }

        [Fact]
        public void MainWindowListsTheUnitsAndClosesTheProviderAfterInactivity()
        {
            Properties.Settings.Default.Login = "fleet";
            Properties.Settings.Default.Password = "secret";
            Properties.Settings.Default.ID = "1234567";
            Properties.Settings.Default.RemoteServerPort = port;
            Properties.Settings.Default.AutoConnect = true;
            // Set first so the provider stays open while the three units are listed.
            Properties.Settings.Default.NoAutoDisconnect = true;
            Properties.Settings.Default.CommonXmlFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImmoControl.xml");
            var form = main = new FormMain();
            form.Show();
            var tabs = Field<TabControl>(form, "tabControlExtraDevices");
            Func<string[]> units = () => tabs.TabPages.Cast<TabPage>().Select(x => x.Text).ToArray();
            Assert.True(Pump(() => units().Length == 3));
            Assert.Equal(new[] { "X21TM-000101", "X21NG-000202", "X21TM-000303" }, units());

            // Closed after the time without tasks, unless NoAutoDisconnect is set.
            object countDown = Field<object>(form, "timerWebProviderAutoDisconnect");
            // Shortens the countdown's private interval so it can fire within the 2000 wait below.
            countDown.GetType().GetField("interval", Private).SetValue(countDown, 300.0);
            var web = Field<DeviceProvider>(form, "webProvider");
            foreach (bool noAutoDisconnect in new[] { true, false })
            {
                Properties.Settings.Default.NoAutoDisconnect = noAutoDisconnect;
                web.CloseProvider();
                // A stopped provider leaves a single "-" tab in place of the units.
                Assert.True(Pump(() => web.State == DeviceProvider.ProviderState.Stopped && units().SequenceEqual(new[] { "-" })));
                web.OpenProvider();
                Assert.True(Pump(() => units().Length == 3));
                // With NoAutoDisconnect the provider must still be running after the wait. Without
                // it, it must have stopped.
                Assert.NotEqual(noAutoDisconnect, Pump(() => web.State == DeviceProvider.ProviderState.Stopped && units().SequenceEqual(new[] { "-" }), 2000));
            }
        }
    }
}
