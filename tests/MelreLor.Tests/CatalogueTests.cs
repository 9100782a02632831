using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xml2CSharp;
using Xunit;

namespace MelreLor.Tests
{
    /// <summary>
    /// The settings model on the shipped catalogue (ImmoControl.xml beside the tests), with the
    /// log and settings files in a temp working directory.
    /// </summary>
    public class CatalogueTests : IDisposable
    {
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldCatalogue = Properties.Settings.Default.CommonXmlFileName;

        /// <summary>
        /// The working directory holds the log and settings files of each test.
        /// </summary>
        public CatalogueTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melrelor-catalogue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            // An absolute path, since the working directory has moved.
            Properties.Settings.Default.CommonXmlFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImmoControl.xml");
        }

        public void Dispose()
        {
            Properties.Settings.Default.CommonXmlFileName = oldCatalogue;
            Environment.CurrentDirectory = oldDirectory;
        }

        /// <summary>A device as the sample provider makes it, with this car and kit ID.</summary>
        private static Device MakeDevice(ushort carID, byte kitID = 0, byte firmwareDay = 15)
        {
            var device = new Device(null, "T-" + carID.ToString("X4"), new byte[16]);
            // 0x13 bytes reach the params at 0x10 to 0x12. The car ID is stored little-endian.
            byte[] settings = new byte[0x13];
            Utils.SetUInt16LE(settings, USBDevice.ImmobTypeAddr, carID);
            settings[USBDevice.ImmoKitIDAddr] = kitID;
            device.SetData(Device.DataType.ID_DeviceType, Device.DataLocation.Local, "SAMPLE");
            // Firmware day 15 meets the forced param's firmware date. The forced-param test uses
            // 16 to miss it.
            device.SetData(Device.DataType.Version_Firmware, Device.DataLocation.Local,
                new FWVersion { fwID = Encoding.ASCII.GetBytes("SAMPLE_____"), majorVersion = 2, minorVersion = 10, day = firmwareDay, month = 3, year = 24 });
            device.SetData(Device.DataType.Data_Settings, Device.DataLocation.Local, settings);
            return device;
        }

        private static Param Param(Settings settings, Device device, string name)
        {
            // Single throws when the name is missing or listed twice.
            return settings.Devices[device].Parameters.ParamList.Single(x => x.Name == name);
        }

        [Fact]
        public void CatalogueListsManufacturiersThenModelsThenModifications()
        {
            var settings = new Settings();

            Manufacturier[] manufacturiers = settings.GetManufacturiers();
            Assert.Equal(new[] { "General", "Peugeot", "Citroen" }, manufacturiers.Select(x => x.Name));
            // General settings' models of the same manufacturier come first.
            Model[] models = settings.GetModels(manufacturiers[1]);
            Assert.Equal(new[] { "Other", "308", "3008" }, models.Select(x => x.Name));
            Assert.Equal(new[] { "308-1", "308-2" }, settings.GetModifications(models[1]).Select(x => x.Id));
            // The shipped entry ends at 0xFFFD.
            Assert.Equal(0xFFFD, settings.MaxCarID);
        }

        [Theory]
        [InlineData(0x0101, 0, "308-1")]   // CarId
        [InlineData(0x1231, 0, "308-2")]   // CarIdMask, four-digit token "1001"
        [InlineData(0x0111, 0, "308-2")]   // CarIdMask, five-digit token "00111" (last three digits over 0xFF)
        [InlineData(0x0202, 0, "3008-1")]  // CarIdSearch
        [InlineData(0x0300, 0, "C4-1")]    // CarIdRange, both bounds inclusive
        [InlineData(0x03FF, 0, "C4-1")]
        [InlineData(0x1510, 2, "0x02")]    // only a kit model covers it
        [InlineData(0x1710, 0, "P-other")] // general settings
        public void DeviceIDsSelectTheirModification(ushort carID, byte kitID, string id)
        {
            var settings = new Settings();

            // AddDevice returns true only when the IDs select a modification.
            Assert.True(settings.AddDevice(MakeDevice(carID, kitID)));
            Assert.Equal(id, settings.Modification.Id);
            Assert.Equal(id == "0x02" ? 1 : 0, settings.Model.IsKit);
        }

        [Theory]
        [InlineData(0x0011)] // a mask's five-digit tokens are not tried when the last three digits fit a byte
        [InlineData(0x0400)] // just past a range
        [InlineData(0x7777)] // in no entry
        public void UnknownCarIDFallsBackToTheCarParserDefaults(ushort carID)
        {
            var settings = new Settings();

            // An unmatched car ID returns false, selects the parser's default modification and
            // writes a warning to the log file.
            Assert.False(settings.AddDevice(MakeDevice(carID)));
            Assert.Same(CarParser.DefaultModification, settings.Modification);
            Assert.Contains($"Warning", File.ReadAllText(Log.FileName));
        }

        [Fact]
        public void ALaterIDSettingsEntryWithoutGeneralSettingsKeepsTheMaximumAndTheFallBack()
        {
            // The shipped entry (0x0000-0xFFFD) and one more for 0x0000-0x00FF without general settings.
            var catalogue = System.Xml.Linq.XDocument.Load(Properties.Settings.Default.CommonXmlFileName);
            // This entry has no general settings. MaxCarID stays 0xFFFD and 0x7777 still falls
            // back.
            catalogue.Root.Add(System.Xml.Linq.XElement.Parse("<IDSettings CarIDSourceDevice=\"IMMO\" KitIDSourceDevice=\"IMMO\" StartCarID=\"0x0000\" ModificationMaximum=\"0x00FF\"><Manufacturiers /></IDSettings>"));
            catalogue.Save("two-entries.xml");
            Properties.Settings.Default.CommonXmlFileName = "two-entries.xml";
            var settings = new Settings();

            Assert.Equal(0xFFFD, settings.MaxCarID);
            Assert.False(settings.AddDevice(MakeDevice(0x7777)));
            Assert.Same(CarParser.DefaultModification, settings.Modification);
        }

        [Fact]
        public void ModificationSelectedByHandIsKept()
        {
            var settings = new Settings();
            // Citroen's first model's first modification.
            Modification c4 = settings.GetModifications(settings.GetModels(settings.GetManufacturiers()[2])[0])[0];

            Assert.True(settings.SelectModification(c4));
            Assert.Same(c4, settings.Modification);
            Assert.Equal("EVA", settings.WorkMode);
        }

        [Fact]
        public void DeviceGetsItsParamsAndOptionsActOnItsSettingsData()
        {
            var settings = new Settings();
            Device device = MakeDevice(0x0101);

            Assert.True(settings.AddDevice(device));
            DeviceSettings deviceSettings = settings.Devices[device];
            // The car mode's params with the general mode's, less the forced one.
            Assert.Equal(new[] { "Autolock", "Comfort closing", "Siren volume", "Engine start" }, deviceSettings.Parameters.ParamList.Select(x => x.Name));
            Param forced = Assert.Single(deviceSettings.ForcedParameters.ParamList);
            Assert.Equal("Service mode", forced.Name);
            Assert.Equal("readonly", forced.TypeAccess);
            Assert.Equal("On", forced.ForcedParamOption.OptionName);
            Assert.Contains(forced, deviceSettings.AdditionalParameters.ParamList);

            Param siren = Param(settings, device, "Siren volume");
            // False reads the device's byte, which is 0 here, giving Low. True gives the catalogue
            // default, Medium, which is 0x01.
            Assert.Equal("Low", settings.GetOption(device, siren, false, out uint value).OptionName);
            Assert.Equal("Medium", settings.GetOption(device, siren, true, out value).OptionName);

            settings.SetOption(device, siren, siren.ComboboxOptions.Single(x => x.OptionName == "High"));
            // High is stored as 0x02 at 0x11.
            Assert.Equal(0x02, ((byte[])device.GetData(Device.DataType.Data_Settings))[0x11]);
            Assert.Equal("High", settings.GetOption(device, siren, false, out value).OptionName);
        }

        [Fact]
        public void CheckOptionsPutsTheCatalogueDefaultsBack()
        {
            var settings = new Settings();
            Device device = MakeDevice(0x0101);
            settings.AddDevice(device);
            byte[] data = (byte[])device.GetData(Device.DataType.Data_Settings);
            data[0x10] = 0x02; // Autolock off (default on), comfort closing on (default off)
            data[0x11] = 0x01; // siren at its default
            data[0x12] = 0x02; // engine start at its default

            string[] changes = settings.CheckOptions(device);

            // Two params, the mis-protection byte and the adapter's IOMap output mapping.
            Assert.Equal(4, changes.Length);
            // 0x01 means autolock on and comfort closing off.
            Assert.Equal(0x01, data[0x10]);
            Assert.Equal(0x01, data[0x11]);
            Assert.Equal(USBDevice.MisProtectionDefault, data[USBDevice.MisProtectionAddr]);
            Assert.Equal(new byte[] { 0x01, 0x02 }, data.Skip((int)USBDevice.IOMapDataAddr).Take(2));
            // A second check finds nothing left to change.
            Assert.Empty(settings.CheckOptions(device));
            Assert.False(settings.CheckOptions());
        }

        [Fact]
        public void ForcedParamNeedsTheFirmwareDateAndRemovingTheDeviceResetsTheCatalogue()
        {
            var settings = new Settings();
            Device forcedDevice = MakeDevice(0x0101);
            settings.AddDevice(forcedDevice);
            // Removing the device resets the catalogue, so the next device builds it again.
            settings.RemoveDevice(forcedDevice);

            // Another firmware date: the param is kept, but no device may reach it.
            Device other = MakeDevice(0x0101, firmwareDay: 16);
            Assert.True(settings.AddDevice(other));
            Param service = Param(settings, other, "Service mode");
            // The param stays listed as forced, but with no access and no forced option.
            Assert.Equal(PSAEeprom.InaccessibleAccess, service.TypeAccess);
            Assert.Null(service.ForcedParamOption);
            Assert.Same(service, settings.Devices[other].ForcedParameters.ParamList.Single());
        }

        [Fact]
        public void SampleProviderBringsADeviceRunsItsTaskAndRemovesIt()
        {
            var provider = new SampleDeviceProvider();
            var arrived = new ManualResetEventSlim();
            var removed = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            var progress = new List<int>();
            Device device = null;
            provider.OnDeviceArrival += d => { device = d; arrived.Set(); };
            provider.OnDeviceRemoved += d => removed.Set();
            // Progress arrives on the provider's thread, hence the lock.
            provider.OnChangeTaskProgress += (t, p, m, e) => { lock (progress) progress.Add(p); if (p == 100) done.Set(); };

            provider.OpenProvider();
            try
            {
                Assert.True(arrived.Wait(5000));
                // The provider announces Connected just after the arrival.
                Assert.True(SpinWait.SpinUntil(() => provider.State == DeviceProvider.ProviderState.Connected, 5000));
                // A sample device of the catalogue's entry: its first car ID, params in reach.
                Assert.Equal(0x0101, device.GetImmobType());
                Assert.Equal(0x13, ((byte[])device.GetData(Device.DataType.Data_Settings)).Length);

                var settings = new Settings();
                Assert.True(settings.AddDevice(device));
                Assert.Equal("308-1", settings.Modification.Id);

                byte[] written = new byte[0x13];
                written[0x10] = 0x03;
                DeviceTask task = device.AddTask(Device.DataType.Data_Settings, DeviceTask.Type.Set, DeviceTask.Trigger.Immidiatelly, 0,
                    "write", null, written, Device.DataLocation.Local, null, 5000, false);
                Assert.True(done.Wait(5000));
                // The task leaves the device's list after it completes.
                SpinWait.SpinUntil(() => device.Tasks.Length == 0, 5000);

                Assert.Equal(DeviceTask.TaskState.Completed, task.State);
                Assert.Equal(new[] { 25, 50, 75, 100 }, progress);
                Assert.Equal(0x03, ((byte[])device.GetData(Device.DataType.Data_Settings))[0x10]);
            }
            finally
            {
                // Closing stops the provider even when an assertion fails, and raises the removal
                // event.
                provider.CloseProvider();
            }
            Assert.True(removed.IsSet);
            Assert.False(device.Connected);
            Assert.Equal(DeviceProvider.ProviderState.Stopped, provider.State);
        }

        [Theory]
        [InlineData(true, 0x0202)]
        [InlineData(false, 0x0101)] // closed without a choice: the selected ID
        public void ListBoxQueryReturnsTheChosenID(bool choose, ushort expected)
        {
            var supportList = new SupportList();
            supportList.Support.Add(new Support { Id = "0x0101", Name = "308 I" });
            supportList.Support.Add(new Support { Id = "0x0202", Name = "3008 I" });
            // 0x0101 is passed as the selected ID, so its item starts selected.
            using (var query = new ListBoxQuery("Modification", supportList, new[] { "0x0101", "0x0202" }, 0x0101))
            {
                var list = query.Controls.OfType<ListView>().Single();
                // ShowDialog blocks, so the choice is made once the dialog is shown.
                query.Shown += (s, e) =>
                {
                    Assert.Equal("0x0202  3008 I", list.Items[1].Text);
                    Assert.True(list.Items[0].Selected);
                    if (!choose)
                    {
                        query.Close();
                        return;
                    }
                    list.Items[0].Selected = false;
                    list.Items[1].Selected = true;
                    // Enter accepts the selected item.
                    typeof(ListBoxQuery).GetMethod("listViewItems_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(query, new object[] { list, new KeyEventArgs(Keys.Enter) });
                };

                Assert.Equal(expected, query.ShowDialogSelectModification());
            }
        }
    }
}
