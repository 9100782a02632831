using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MelreLor.Stubs;
using Xunit;

namespace MelreLor.Tests
{
    public class AccountRegistrationTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh instance, so every test has its own empty folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "melrelor-account-" + Guid.NewGuid().ToString("N"));
        readonly string oldDir = Environment.CurrentDirectory;

        public AccountRegistrationTests()
        {
            Directory.CreateDirectory(dir);
            // The portable settings file and the label file are looked for here. The
            // settings-folder test expects this folder to be the one opened.
            Environment.CurrentDirectory = dir;
            // The program applies the provider once; other test classes may already have done so.
            RemoveProvider();
            Utils.SetPortableSettingsProvider();
            // Reload makes the values come from the new provider's file, not from a previous
            // test's memory.
            Properties.Settings.Default.Reload();
        }

        public void Dispose()
        {
            // The saved account would stay in memory for the next test class's main window.
            Properties.Settings.Default.Reset();
            RemoveProvider();
            // Reset runs while the portable provider is still attached, so it writes the defaults
            // to this test's file.
            Properties.Settings.Default.Reload();
            Environment.CurrentDirectory = oldDir;
        }

        static void RemoveProvider()
        {
            if (Properties.Settings.Default.Providers["PortableSettingsProvider"] != null)
                Properties.Settings.Default.Providers.Remove("PortableSettingsProvider");
        }

        static T Get<T>(object form, string field)
        {
            // Reads a private designer field by name. Renaming a control makes GetField return
            // null, and this line then throws NullReferenceException.
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Pump(Func<bool> done)
        {
            // At most 1000 rounds of 10 ms, about 10 s. It then returns whether or not done is
            // true, and the following assert reports the failure.
            for (int i = 0; i < 1000 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Answers the next message boxes in turn; returns the captions of those answered.</summary>
        internal static List<string> AnswerMessageBoxes(params DialogResult[] answers)
        {
            var captions = new List<string>();
            // A WinForms timer ticks on the UI thread, and the message box's modal loop keeps it
            // ticking while the box is open. Setting DialogResult closes the box.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null)
                    return;
                box.DialogResult = answers[captions.Count];
                captions.Add(box.Text);
                if (captions.Count == answers.Length)
                    timer.Stop();
            };
            timer.Start();
            // The list fills later, as the boxes are answered. Read it only after the click that
            // shows them has returned.
            return captions;
        }

        /// <summary>Puts first on PATH an xdg-open that writes what it is asked to open to opened; returns the PATH before.</summary>
        internal static string RecordXdgOpen(string dir, string opened)
        {
            string bin = Path.Combine(dir, "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // ':' is the Unix PATH separator. The old PATH is returned so the caller can restore
            // it.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            return path;
        }

        [Fact]
        public void AccountDialogShowsSavedValuesAndSavesOnlyASevenCharacterID()
        {
            Properties.Settings.Default.Login = "driver";
            Properties.Settings.Default.ID = "1234567";
            Properties.Settings.Default.ListenOnly = true;
            Properties.Settings.Default.Save();

            var dialog = new AccountSettings();
            Assert.Equal("driver", dialog.Login);
            Assert.Equal("1234567", dialog.ID);
            Assert.True(dialog.ListenOnly);
            Assert.False(dialog.AutoConnect);

            dialog.Show();
            // Five characters is refused. One box captioned "ID" appears and the dialog stays
            // open.
            Get<TextBox>(dialog, "textBoxID").Text = "12345";
            var captions = AnswerMessageBoxes(DialogResult.OK);
            Get<Button>(dialog, "buttonSave").PerformClick();
            Assert.Equal(new[] { "ID" }, captions);
            Assert.False(dialog.IsDisposed);

            Get<TextBox>(dialog, "textBoxID").Text = "7654321";
            Get<Button>(dialog, "buttonSave").PerformClick();
            Assert.True(dialog.IsDisposed);
            Assert.Equal("7654321", dialog.ID);
        }

        [Fact]
        public void ToolsMenuOpensTheSettingsFolderResetsTheSettingsAndRequestsOperations()
        {
            // A file manager that records what it was asked to open.
            string opened = Path.Combine(dir, "opened.txt");
            string path = RecordXdgOpen(dir, opened);

            Properties.Settings.Default.Login = "driver";
            Properties.Settings.Default.AutoConnect = true;
            Properties.Settings.Default.Save();

            var dialog = new AccountSettings();
            dialog.Show();
            try
            {
                Get<ToolStripMenuItem>(dialog, "toolStripMenuItemOpenSettingsFolder").PerformClick();
                // The file manager runs as a separate process, so the test waits for its file.
                Pump(() => File.Exists(opened));
                Assert.Equal(dir, File.ReadAllText(opened).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // Yes confirms the reset, and No declines the restart that is offered after it.
            var captions = AnswerMessageBoxes(DialogResult.Yes, DialogResult.No);
            Get<ToolStripMenuItem>(dialog, "toolStripMenuItemRemoveAllSettings").PerformClick();
            Assert.Equal(new[] { "Configurator settings", "Restart" }, captions);
            var file = XDocument.Load(new PortableSettingsProvider().ApplicationSettingsFile).Root;
            Assert.Equal("", file.Element("Login").Value);
            Assert.Equal("False", file.Element("AutoConnect").Value);
            // The reset writes defaults rather than emptying every value, so this name stays.
            Assert.Equal("ImmoControl.xml", file.Element("CommonXmlFileName").Value);
            Assert.Equal("", Properties.Settings.Default.Login);
            Assert.False(Properties.Settings.Default.AutoConnect);
            Assert.Equal(AccountSettings.RequestType.None, dialog.OperationRequest);

            Get<ToolStripMenuItem>(dialog, "deviceRegistrationToolStripMenuItem").PerformClick();
            Assert.Equal(AccountSettings.RequestType.DeviceRegistration, dialog.OperationRequest);
            Assert.True(dialog.IsDisposed);

            dialog = new AccountSettings();
            dialog.Show();
            Get<ToolStripMenuItem>(dialog, "massOperationsToolStripMenuItem").PerformClick();
            Assert.Equal(AccountSettings.RequestType.MassOperations, dialog.OperationRequest);
            Assert.True(dialog.IsDisposed);
        }

        /// <summary>Opens the account dialog from the main window and acts on it once it shows.</summary>
        static void FromMainWindow(FormMain form, Action<AccountSettings> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<AccountSettings>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                act(dialog);
            };
            timer.Start();
            // The handler shows the dialog modally and returns only after it closes. The timer's
            // act therefore runs inside that modal loop.
            typeof(FormMain).GetMethod("toolStripButtonProviderSettings_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
        }

        [Fact]
        public void MainWindowStoresTheAccountOnlyWhenTheDialogSavedIt()
        {
            Properties.Settings.Default.Login = "driver";
            Properties.Settings.Default.ID = "1234567";
            Properties.Settings.Default.Save();
            var form = new FormMain();

            // Closed with the close box after a refused ID: nothing is stored.
            FromMainWindow(form, dialog =>
            {
                Get<TextBox>(dialog, "textBoxLogin").Text = "typed";
                Get<TextBox>(dialog, "textBoxID").Text = "123";
                AnswerMessageBoxes(DialogResult.OK);
                Get<Button>(dialog, "buttonSave").PerformClick();
                // Closing with the close box after the refused save must store neither the login
                // nor the ID.
                dialog.Close();
            });
            Assert.Equal("driver", Properties.Settings.Default.Login);
            Assert.Equal("1234567", Properties.Settings.Default.ID);

            // "Remove all settings" stays a reset.
            FromMainWindow(form, dialog =>
            {
                AnswerMessageBoxes(DialogResult.Yes, DialogResult.No);
                Get<ToolStripMenuItem>(dialog, "toolStripMenuItemRemoveAllSettings").PerformClick();
                dialog.Close();
            });
            Assert.Equal("", Properties.Settings.Default.Login);
            Assert.Equal("", XDocument.Load(new PortableSettingsProvider().ApplicationSettingsFile).Root.Element("ID").Value);

            FromMainWindow(form, dialog =>
            {
                Get<TextBox>(dialog, "textBoxLogin").Text = "owner";
                Get<TextBox>(dialog, "textBoxID").Text = "7654321";
                Get<Button>(dialog, "buttonSave").PerformClick();
            });
            Assert.Equal("7654321", XDocument.Load(new PortableSettingsProvider().ApplicationSettingsFile).Root.Element("ID").Value);
            Assert.Equal("owner", Properties.Settings.Default.Login);
            form.Dispose();
        }

        const string Imei = "356938035643809";

        static Device Phone(string serial, string totalMemory = "1024 MB")
        {
            var device = new Device(null, serial, new byte[16]);
            // The IMEI is stored behind a "A0000" prefix, and the window is expected to show it
            // without that prefix. Registration uses Imei.Substring(2): "356938035643809" gives
            // "6938035643809".
            device.SetData(Device.DataType.ID_IMEI, Device.DataLocation.Local, "A0000" + Imei);
            device.SetData(Device.DataType.ID_IMSI, Device.DataLocation.Local, "520031234567890");
            device.Properties["SIM"] = "Ready";
            device.Properties["Phone Number"] = "0812345678";
            device.Properties["Total Memory"] = totalMemory;
            device.Properties["Available Memory"] = "600 MB";
            return device;
        }

        static DeviceRegistration Window(string url)
        {
            var window = new DeviceRegistration();
            window.Show();
            Get<TextBox>(window, "textBoxConnectionString").Text = url;
            return window;
        }

        static void WaitForAnswers(RegistrationService service, int count)
        {
            Pump(() => service.Answers.Length >= count);
            // After the expected count arrives, the test waits 500 ms more, so a request sent
            // twice would appear in Answers.
            var until = DateTime.Now.AddMilliseconds(500);
            Pump(() => DateTime.Now > until);
        }

        [Fact]
        public void RegistersASelectedPhonePrintsItsLabelOnceAndClearsOnRemoval()
        {
            File.WriteAllText(Path.Combine(dir, "Labonnee.btw"), "label");
            using (var service = new RegistrationService())
            {
                var window = Window("");
                var button = Get<Button>(window, "buttonAction");
                var info = Get<RichTextBox>(window, "richTextBoxInfo");

                Assert.True(window.OnDeviceSelected(Phone("LBN-100")));
                // Typed after the phone was selected, as when the window opens on a selected device.
                Get<TextBox>(window, "textBoxConnectionString").Text = service.Url;
                Assert.Contains("IMEI: " + Imei, info.Text);
                Assert.Contains("Number: 0812345678", info.Text);
                Assert.Equal("5. ลงทะเบียน", button.Text);

                button.PerformClick();
                Pump(() => button.Text == "5. พิมพ์ป้ายโทรศัพท์");
                Assert.Equal(new[] { "Register " + Imei.Substring(2) + " OK" }, service.Answers);
                Assert.Equal("5. พิมพ์ป้ายโทรศัพท์", button.Text);

                button.PerformClick();
                WaitForAnswers(service, 2);
                Assert.Equal("Print " + Imei.Substring(2) + " OK", service.Answers[1]);
                string printed = File.ReadAllText(Path.Combine(dir, "Labonnee_temp.printed.txt"));
                // Exactly one "Printer=" block shows the label was printed once, although the
                // print click started the request.
                Assert.Equal(1, printed.Split('\n').Count(l => l.StartsWith("Printer=")));
                Assert.Contains("LabonneeName=ลาบอนนี้ LBN 100", printed);
                // The link carries the user and password registered.
                Assert.Contains("barcode1=" + service.Url + "/r.aspx?i=" + Imei.Substring(2) + "&p=" + window.Password, printed);
                Assert.Contains("text2=" + Imei, printed);
                Assert.Contains("text4=0812345678", printed);

                window.OnDeviceRemoved(null);
                Assert.Equal("", info.Text);
                Assert.False(button.Enabled);
                window.Close();
            }
        }

        [Fact]
        public void RefusesAnUnknownSerialOrTooLittleMemory()
        {
            var window = Window("http://127.0.0.1:18499");
            var info = Get<RichTextBox>(window, "richTextBoxInfo");

            Assert.False(window.OnDeviceSelected(Phone("LBN-999")));
            Assert.Contains("ไม่เคยลงทะเบียน", info.Text);
            Assert.DoesNotContain("IMEI", info.Text);

            Assert.True(window.OnDeviceSelected(Phone("LBN-100")));
            // The same serial with less total memory is treated as a clone and disables the action
            // button.
            Assert.False(window.OnDeviceSelected(Phone("LBN-100", "256 MB")));
            Assert.Contains("Clone", info.Text);
            Assert.False(Get<Button>(window, "buttonAction").Enabled);
            window.Close();
        }

        [Fact]
        public void ARepeatedRegistrationIsRefusedAndOffersNoLabel()
        {
            using (var service = new RegistrationService())
            {
                var window = Window(service.Url);
                var button = Get<Button>(window, "buttonAction");
                // The same phone is registered twice. The first call succeeds and the second must
                // get AlreadyRegistered.
                for (int i = 1; i <= 2; i++)
                {
                    Assert.True(window.OnDeviceSelected(Phone("LBN-100")));
                    button.PerformClick();
                    WaitForAnswers(service, i);
                }
                Assert.Equal("Register " + Imei.Substring(2) + " AlreadyRegistered", service.Answers[1]);
                Assert.Equal("5. ลงทะเบียน", button.Text);
                Assert.EndsWith("AlreadyRegistered", Get<RichTextBox>(window, "richTextBoxInfo").Text);
                window.Close();
            }

            // A server that cannot be reached is told too.
            var offline = Window("http://127.0.0.1:1");
            var info = Get<RichTextBox>(offline, "richTextBoxInfo");
            Assert.True(offline.OnDeviceSelected(Phone("LBN-100")));
            Get<Button>(offline, "buttonAction").PerformClick();
            string sent = info.Text;
            // The failure arrives asynchronously, so the test waits for the info text to change
            // from what the click left.
            Pump(() => info.Text != sent);
            Assert.NotEqual(sent, info.Text);
            offline.Close();
        }
    }
}
