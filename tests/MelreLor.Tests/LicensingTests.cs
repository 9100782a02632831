using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PortAPILib;
using Xml2CSharp;
using Xunit;
using static MelreLor.Tests.AccountRegistrationTests;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// The licensing window of the simulated ESM module, opened from the main window's object
    /// menu: the module's licence info, an upload the module refuses, the purchase link; and the
    /// licence panel's check, which fails closed.
    /// </summary>
    public class LicensingTests : MainWindowTest
    {
        private readonly FormMain form = new FormMain();

        public LicensingTests()
        {
            form.Show();
        }

        public override void Dispose()
        {
            form.Close();
            form.Dispose();
            base.Dispose();
        }

        private static void Click(object owner, string handler)
        {
            // Invokes a private handler with a null sender and null args. This only works for
            // handlers that read neither.
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, null });
        }

        /// <summary>Connects, selects the module and opens its licensing window from the object menu.</summary>
        private Licensing Open()
        {
            Field<ToolStripButton>(form, "toolStripButtonStartConnection").PerformClick();
            TabControl tabs = Field<TabControl>(form, "tabControlExtraDevices");
            // The module's tab only appears after it connects, so the tab is waited for.
            Assert.True(Pump(() => tabs.TabPages.Cast<TabPage>().Any(x => x.Tag is ESMDevice)));
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag is ESMDevice);
            Field<ToolStripDropDownButton>(form, "toolStripDropDownButtonObject").DropDownItems.Cast<ToolStripItem>().Single(x => x.Text == "Licensing").PerformClick();
            // Single requires exactly one licensing window, which is why every test closes its
            // window.
            return Application.OpenForms.OfType<Licensing>().Single();
        }

        private static string[] Licences(Licensing licensing)
        {
            // The value link texts of every licence panel, in control order.
            return All(licensing).OfType<LicenseParametersPanel>().SelectMany(All).OfType<LinkLabel>().Select(x => x.Text).ToArray();
        }

        /// <summary>Uploads a file through the window's file dialog, which a timer fills in and accepts.</summary>
        private static void Upload(Licensing licensing, string file)
        {
            // Opening the file dialog blocks inside Click. This UI-thread timer ticks in the
            // dialog's modal loop, polls every 300 ms for it, then types the path into the
            // editable combo box and accepts.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !(x is FormMain) && !(x is Licensing) && x.AcceptButton != null);
                if (dialog == null)
                    return;
                // Stopped first so the tick cannot fill in a second dialog.
                timer.Stop();
                All(dialog).OfType<ComboBox>().Single(x => x.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            Field<OpenFileDialog>(licensing, "openFileDialogLicenseFile").InitialDirectory = Path.GetDirectoryName(file);
            Click(licensing, "linkLabelUploadLicenseFile_LinkClicked");
        }

        [Fact]
        public void TheWindowShowsTheModulesGuidNoSignatureAndItsParametersNotLicensed()
        {
            Licensing licensing = Open();

            // The label shows the first 8 GUID bytes reversed as uppercase hex. For bytes 01 02 …
            // 08 it shows "GUID=0807060504030201".
            Assert.Equal("GUID=" + string.Concat(CoSiDevice.GUID.Take(8).Reverse().Select(x => x.ToString("X2"))), Field<Label>(licensing, "labelAdapterGUID").Text);
            Assert.Equal("File signature not found", Field<Label>(licensing, "labelAdapterLicenseFileState").Text);
            Assert.True(Field<LinkLabel>(licensing, "linkLabelUploadLicenseFile").Visible);
            TabControl tabs = Field<TabControl>(licensing, "licenseTabControl");
            Assert.Same(Field<Panel>(licensing, "panelScroll"), tabs.Parent);
            Assert.Equal("EVA", tabs.TabPages.Cast<TabPage>().Single().Text);
            Assert.Equal(new[] { "Not licensed", "Not licensed", "Not licensed" }, Licences(licensing));
            licensing.Close();
        }

        [Fact]
        public void AFileOfTheWrongSizeIsNotValidAndALicenceFileIsRefusedByTheModule()
        {
            Licensing licensing = Open();
            // Written relative to the current directory, which must be dir, where the uploads look
            // for them.
            File.WriteAllBytes("short.ESM", new byte[100]);
            File.WriteAllBytes("licence.esm", new byte[1082]);

            // The size check fails in the window itself: exactly one message box appears,
            // captioned with the application name, and the file state is left unchanged.
            var captions = AnswerMessageBoxes(DialogResult.OK);
            Upload(licensing, Path.Combine(dir, "short.ESM"));
            Assert.Equal(new[] { Lang.ApplicationName }, captions);
            Assert.Equal("File signature not found", Field<Label>(licensing, "labelAdapterLicenseFileState").Text);

            // A 1082-byte file gets past the window's check to the module, which refuses it.
            Upload(licensing, Path.Combine(dir, "licence.esm"));
            Assert.Equal(6, licensing.device.ErrorCode);
            Assert.Equal("The file has an inappropriate format", Field<Label>(licensing, "labelAdapterLicenseFileState").Text);
            Assert.True(Field<LinkLabel>(licensing, "linkLabelUploadLicenseFile").Visible);
            Assert.Equal(new[] { "Not licensed", "Not licensed", "Not licensed" }, Licences(licensing));
            licensing.Close();
        }

        [Fact]
        public void ThePurchaseLinkOpensThePortalWithTheModulesGuid()
        {
            string opened = Path.Combine(dir, "opened.txt");
            // RecordXdgOpen returns the old PATH, and the finally block restores it even when an
            // assertion fails.
            string path = RecordXdgOpen(dir, opened);
            try
            {
                Licensing licensing = Open();
                Assert.True(Field<LinkLabel>(licensing, "linkLabelAllLicenses").Visible);
                Click(licensing, "linkLabelAllLicenses_LinkClicked");
                Assert.True(Pump(() => File.Exists(opened)));
                // Unlike the label, the link uses all 16 GUID bytes in order, with the dashes
                // removed.
                Assert.Equal("http://license-portal.example/Product/Subscribe?key=" + BitConverter.ToString(CoSiDevice.GUID).Replace("-", ""), File.ReadAllText(opened).Trim());
                licensing.Close();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void AParameterIsNotLicensedUnlessTheLicenceCheckAnswers()
        {
            // Without an OnReadLicense handler, no parameter counts as licensed.
            var panel = new LicenseParametersPanel { NameHeight = 20, Parameters = new Params { ParamList = new[] { new Param { Name = "Autolock" } } } };
            panel.LoadDeviceInfo();
            Assert.False(panel.IsParameterLicensed(0));
            Assert.Equal("Not licensed", All(panel).OfType<LinkLabel>().Single().Text);

            panel.OnReadLicense += (Param param, byte licenseIndex, out bool licensed) => licensed = param.Title == "Autolock";
            // The handler only takes effect when the device info is loaded again.
            panel.LoadDeviceInfo();
            Assert.True(panel.IsParameterLicensed(0));
            Assert.Equal("Licensed", All(panel).OfType<LinkLabel>().Single().Text);
        }
    }
}
