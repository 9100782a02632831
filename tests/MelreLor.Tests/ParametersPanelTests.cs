using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xml2CSharp;
using Xunit;

namespace MelreLor.Tests
{
    /// <summary>
    /// A device's settings panel on the shipped catalogue (ImmoControl.xml beside the tests), driven
    /// as a user does: clicking the value links, the selector's values and buttons.
    /// </summary>
    public class ParametersPanelTests : IDisposable
    {
        /// <summary>
        /// Both are process-wide, so they are saved here and restored in Dispose.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldCatalogue = Properties.Settings.Default.CommonXmlFileName;
        private readonly Settings settings;
        private readonly Device device;
        private readonly Form form = new Form();
        private readonly Panel host = new Panel { Dock = DockStyle.Fill };

        public ParametersPanelTests()
        {
            // Each test gets its own fresh current directory.
            string dir = Path.Combine(Path.GetTempPath(), "melrelor-panels-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Properties.Settings.Default.CommonXmlFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImmoControl.xml");

            // The sample device of car 0x0101: Autolock on, Siren volume high.
            device = new Device(null, "SAMPLE-0001", new byte[16]);
            // 0x13 bytes reach address 0x12. Autolock is at 0x10 and Siren volume at 0x11, where 0
            // = Low, 1 = Medium and 2 = High.
            byte[] data = new byte[0x13];
            Utils.SetUInt16LE(data, USBDevice.ImmobTypeAddr, 0x0101);
            data[0x10] = 0x01;
            data[0x11] = 0x02;
            device.SetData(Device.DataType.ID_DeviceType, Device.DataLocation.Local, "SAMPLE");
            device.SetData(Device.DataType.Version_Firmware, Device.DataLocation.Local,
                new FWVersion { fwID = Encoding.ASCII.GetBytes("SAMPLE_____"), majorVersion = 2, minorVersion = 10, day = 15, month = 3, year = 24 });
            device.SetData(Device.DataType.Data_Settings, Device.DataLocation.Local, data);
            settings = new Settings();
            // The device's settings must be registered before a panel can be built.
            Assert.True(settings.AddDevice(device));
            form.Controls.Add(host);
            form.Show();
        }

        public void Dispose()
        {
            // The form is disposed first, while the test's catalogue path is still set.
            form.Dispose();
            Properties.Settings.Default.CommonXmlFileName = oldCatalogue;
            Environment.CurrentDirectory = oldDirectory;
        }

        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        private byte Data(int address)
        {
            return ((byte[])device.GetData(Device.DataType.Data_Settings))[address];
        }

        private ParametersPanel Panel { get { return All(host).OfType<ParametersPanel>().Single(); } }

        private Dictionary<string, LinkLabel> Values()
        {
            ParametersPanel panel = Panel;
            // Names are the plain labels directly under the panel, and each link is keyed by the
            // label with the same Top. Names must therefore be unique, with one per row.
            List<Label> names = All(panel).OfType<Label>().Where(x => !(x is LinkLabel) && x.Parent == panel).ToList();
            return All(panel).OfType<LinkLabel>().ToDictionary(x => names.Single(n => n.Top == x.Top).Text);
        }

        private ParameterValueSelector OpenSelector(string name)
        {
            Click(Values()[name]);
            // The most recently created selector is the one just opened.
            return All(Panel).OfType<ParameterValueSelector>().Last();
        }

        [Fact]
        public void PanelShowsTheDeviceValuesAndTheSelectorWritesTheChosenOne()
        {
            Assert.Same(settings.Devices[device], device.DeviceSettings);
            device.CreateSettingsPanel(host);

            Assert.Equal(new[] { "Autolock", "Comfort closing", "Siren volume", "Engine start" }, Values().Keys);
            Assert.Equal(new[] { "On", "Off", "High", "Off" }, Values().Values.Select(x => x.Text));
            Assert.Equal(0, Values().Values.First().Top);

            ParameterValueSelector selector = OpenSelector("Siren volume");
            Assert.True(selector.Visible);
            RadioButton[] rows = All(selector).OfType<RadioButton>().ToArray();
            Assert.Equal(new[] { "Low", "Medium", "High" }, rows.Select(x => x.Text));
            Assert.Equal("High", rows.Single(x => x.Checked).Text);
            Assert.True(rows[0].Top < rows[1].Top && rows[1].Top < rows[2].Top, "the rows are stacked");

            Click(rows[0]);
            Assert.Equal(0x00, Data(0x11));
            Assert.Equal("Low", Values()["Siren volume"].Text);

            Button next = All(selector).OfType<Button>().Single(x => x.Text == ">");
            Button previous = All(selector).OfType<Button>().Single(x => x.Text == "<");
            Click(next);
            // Param indices follow list order: 0 Autolock, 1 Comfort closing, 2 Siren volume, 3
            // Engine start.
            Assert.Equal(3, selector.ParameterIndex);
            Assert.Equal(new[] { "Off", "On" }, All(selector).OfType<RadioButton>().Select(x => x.Text));
            Click(previous);
            Click(previous);
            Assert.Equal(1, selector.ParameterIndex);

            // OK walks on to the next param, and closes the selector after the last one.
            Button ok = All(selector).OfType<Button>().Single(x => x.Text == "ok");
            Click(ok);
            // OK moves from index 1 to 2; two more presses pass the last param and close the
            // selector.
            Assert.Equal(2, selector.ParameterIndex);
            Click(ok);
            Click(ok);
            Assert.False(selector.Visible);

            List<string> undefined = null;
            Assert.True(Panel.IsAllParametersDefined(ref undefined));
        }

        [Fact]
        public void ATypedValueIsWrittenAsTheOptionOfThatValue()
        {
            device.CreateSettingsPanel(host);
            // More options than the selector lists: it offers a text box.
            foreach (Option option in settings.Devices[device].Parameters.ParamList.Single(x => x.Name == "Siren volume").ComboboxOptions)
                option.ValueMinMaxOptionsModeThreshold = 3;

            ParameterValueSelector selector = OpenSelector("Siren volume");
            Assert.Empty(All(selector).OfType<RadioButton>());
            TextBox box = All(selector).OfType<TextBox>().Single();
            // Typing writes at once, and the value 1 is shown as the option Medium.
            box.Text = "1";

            Assert.Equal(0x01, Data(0x11));
            Assert.Equal("Medium", Values()["Siren volume"].Text);
        }

        [Fact]
        public void ReadOnlyParamsDoNotOpenTheSelectorAndReloadingFollowsSettings()
        {
            device.CreateSettingsPanel(host);
            Param autolock = settings.Devices[device].Parameters.ParamList.Single(x => x.Name == "Autolock");
            autolock.TypeAccess = "readonly";
            // The panel is reloaded so the read-only access takes effect.
            device.LoadSettingsPanel();

            Click(Values()["Autolock"]);
            Assert.Empty(All(Panel).OfType<ParameterValueSelector>());

            // The device changes behind the panel: a refresh shows it.
            device.SetValue(Device.PackValue(0x10, 0, 1, 0));
            device.RefreshSettingsPanel();
            Assert.Equal("Off", Values()["Autolock"].Text);

            // Settings builds the device's params again: the panel follows.
            Params old = Panel.Parameters;
            settings.AddDevice(device);
            // AddDevice builds a new Params, which the panel only picks up through
            // CheckSettingsPanel.
            device.CheckSettingsPanel();
            Assert.NotSame(old, Panel.Parameters);
            Assert.Same(settings.Devices[device].Parameters, Panel.Parameters);

            settings.RemoveDevice(device);
            // Removal clears DeviceSettings; the panel has to be destroyed separately.
            Assert.Null(device.DeviceSettings);
            device.DestroySettingsPanel();
            Assert.Empty(host.Controls);
        }

        private static Params MakeParams(params string[] names)
        {
            return new Params
            {
                ParamList = names.Select(name => new Param
                {
                    Name = name,
                    TypeAccess = USBDevice.WritableAccess,
                    ComboboxOptions = new[] { new Option { OptionName = "Off", Value = 0 }, new Option { OptionName = "On", Value = 1 } },
                }).ToArray()
            };
        }

        [Fact]
        public void HiddenParamsStayUndefinedAndForcedParamsShorterThanTheListAreKept()
        {
            var panel = new ParametersPanel { NameHeight = 20 };
            Params parameters = MakeParams("A", "B", "C");
            // A hidden param cannot be set from the panel, so it stays undefined.
            parameters.ParamList[1].Visible = false;
            panel.Parameters = parameters;
            panel.ShowParametersPanel(false, 0, 100, false);

            List<string> undefined = null;
            Assert.False(panel.IsAllParametersDefined(ref undefined));
            // Undefined params are reported by name into a list created from null.
            Assert.Equal(new[] { "B" }, undefined);

            Params forced = MakeParams("A");
            panel.ForcedParameters = forced;
            // Parameters is assigned again after ForcedParameters. The single forced param is
            // kept, with its Off option chosen.
            panel.Parameters = parameters;
            Assert.Equal("Off", forced.ParamList[0].Option.Text);
        }
    }
}
