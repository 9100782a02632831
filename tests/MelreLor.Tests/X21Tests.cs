using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HidLibrary;
using MelreLor.Stubs;
using Xunit;
using static MelreLor.Tests.FormMainTests;

namespace MelreLor.Tests
{
    /// <summary>
    /// X21 units over USB HID, on simulated units: the main window's provider, the settings grid,
    /// the exchange's uploads, reboot and diagnostic mode, registration, and the frame layout.
    /// </summary>
    public class X21Tests : MainWindowTest
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private FormMain form;

        public override void Dispose()
        {
            form?.Close();
            form?.Dispose();
            // Detaches every unit a test attached, so none is left for the next test.
            foreach (SimulatedX21Unit unit in SimulatedX21Unit.Attached)
                unit.Detach();
            base.Dispose();
        }

        private static X21HIDExchange Exchange(SimulatedX21Unit unit)
        {
            X21HIDExchange exchange = new X21HIDExchange();
            // Hooks the exchange straight to the simulated HID device, without a provider.
            exchange.hidEventCacher(unit.Hid, EventArgs.Empty);
            return exchange;
        }

        /// <summary>"Connect" in the main window, until the unit's tab is selected and in the settings.</summary>
        private X21Device Connect()
        {
            form = new FormMain();
            form.Show();
            Field<ToolStripButton>(form, "toolStripButtonStartConnection").PerformClick();
            TabControl tabs = Field<TabControl>(form, "tabControlExtraDevices");
            Assert.True(Pump(() => form.settings.Devices.Keys.OfType<X21Device>().Any()));
            X21Device device = form.settings.Devices.Keys.OfType<X21Device>().Single();
            // The tab is found by its Tag, so the exact device instance must be the one selected.
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag == device);
            return device;
        }

        [Fact]
        public void ConnectBringsTheUnitWithItsModelFirmwareVersionAndSerial()
        {
            SimulatedX21Unit.Attach("X21TM");
            X21Device device = Connect();

            Assert.IsType<X21TM_Device>(device);
            Assert.Equal("X21TM-0100", Field<TabControl>(form, "tabControlExtraDevices").SelectedTab.Text);
            // High byte 3, low byte 2, shown elsewhere as "3.2".
            Assert.Equal((ushort)0x0302, device.FirmwareVersion);
            Assert.Equal(1, ((FWVersion)device.GetData(Device.DataType.Version_Bootloader)).majorVersion);
            Assert.Equal("A0000356938035643802", device.Properties["ESN"]);
        }

        [Fact]
        public void TheSettingsGridShowsTheUnitsSettingsAndApplyWritesAChangeToTheUnit()
        {
            SimulatedX21Unit unit = SimulatedX21Unit.Attach("X21TM");
            X21Device device = Connect();
            PropertyGrid grid = Field<Panel>(form, "panelSettings").Controls.OfType<PropertyGrid>().Single();
            PropertyDescriptorCollection settings = TypeDescriptor.GetProperties(grid.SelectedObject);

            PropertyDescriptor canSpeed = settings["Main.CANSpeed"];
            Assert.Equal("CAN", canSpeed.Category);
            Assert.Equal("500 kbit/s", canSpeed.Converter.ConvertToString(canSpeed.GetValue(null)));
            Assert.Equal("203.0.113.4", settings["Main.WlnServerURL"].GetValue(null));
            Assert.Equal("internet", settings["Main.APN"].GetValue(null));

            settings["Main.APN"].SetValue(grid.SelectedObject, "m2m");
            settings["Main.CANSpeed"].SetValue(grid.SelectedObject, canSpeed.Converter.ConvertFromString("250 kbit/s"));
            // SetValue only edits the grid's object. The unit changes after Apply.
            Assert.DoesNotContain("m2m", unit.Settings);
            Field<Button>(form, "buttonApplyAll").PerformClick();

            Assert.True(Pump(() => unit.Settings.Contains("Main.APN=m2m")));
            Assert.True(Pump(() => device.Tasks.Length == 0));
            string settingsStr;
            byte[] database;
            Assert.True(device.Exchange.GetSettings(out settingsStr, out database));
            Assert.Contains("Main.CANSpeed=250", settingsStr);
            Assert.Contains("Main.WlnServerURL=203.0.113.4", settingsStr);
        }

        /// <summary>
        /// An image as firmware is laid out: 0x55, UInt16 L, L bytes, then the bootloader's and the
        /// application's (4.1) version records. Byte 2, L's high byte, is its begin type.
        /// </summary>
        private static byte[] Image(ushort length)
        {
            // Three header bytes, the body, then two 6-byte version records. For 0xC3F0 that is 3
            // + 50160 + 12 = 50175 bytes.
            byte[] image = new byte[3 + length + 12];
            // Seeded with the length, so each size always gets the same content.
            new Random(length).NextBytes(image);
            image[0] = 0x55;
            // Little-endian, so 0xC3F0 puts 0xF0 at byte 1 and 0xC3 at byte 2, the begin type
            // under which the unit stores it.
            BitConverter.GetBytes(length).CopyTo(image, 1);
            new byte[] { 0x22, 0, 1, 1, 1, 0, 0x22, 0, 2, 4, 1, 0 }.CopyTo(image, 3 + length);
            return image;
        }

        [Fact]
        public void UploadsStoreTheImageWithItsCrcReportProgressAndARefusedImageEndsWithAnError()
        {
            SimulatedX21Unit unit = SimulatedX21Unit.Attach("X21TM");
            X21HIDExchange exchange = Exchange(unit);
            List<Tuple<TransferResult, double>> progress = new List<Tuple<TransferResult, double>>();
            exchange.SendDataProgressCallback = (result, value) => progress.Add(Tuple.Create(result, value));

            byte[] firmware = Image(0xC3F0);
            exchange.BeginFWUpdate(firmware);
            exchange.CommitUpdate(firmware);
            Assert.Equal(firmware, unit.Images[0xC3]);
            Assert.Equal(new double[] { 0, 65, 100 }, progress.Select(x => x.Item2));
            // Bytes 4, 1 are the application version from the image's trailer.
            Assert.Equal(new byte[] { 4, 1 }, exchange.GetFWVersion().Skip(3 + 6 + 3).Take(2));

            byte[] wave = Image(0xC4F0);
            exchange.BeginWaveUpdate(wave);
            exchange.CommitUpdate(wave);
            Assert.Equal(wave, unit.Images[0xC4]);
            Assert.Equal(100, progress.Last().Item2);

            byte[] settings = SettingsModule.Assemble("Main.APN=m2m\n");
            exchange.BeginSettingsUpdate(settings);
            exchange.CommitUpdate(settings);
            Assert.Equal(settings, unit.Images[0xC5]);
            Assert.Equal("Main.APN=m2m\n", unit.Settings);

            progress.Clear();
            // 3 MiB under begin type 0xC3 must be refused, and the last callback reports Error.
            byte[] tooLarge = new byte[3 * 1024 * 1024];
            tooLarge[2] = 0xC3;
            Assert.False(exchange.SendData(tooLarge));
            Assert.Equal(TransferResult.Error, progress.Last().Item1);
        }

        [Fact]
        public void AGsmModemUpdateSendsEveryFragmentOfTheImageAndFailsWithoutTheUnitsAcknowledgement()
        {
            SimulatedX21Unit unit = SimulatedX21Unit.Attach("X21NG");
            X21HIDExchange exchange = Exchange(unit);
            List<double> progress = new List<double>();
            exchange.SendDataProgressCallback = (result, value) => progress.Add(result == TransferResult.Success ? value : -1);
            byte[] image = new byte[2560];
            new Random(1).NextBytes(image);

            string resultStr;
            // The image length goes to the unit as BitConverter bytes.
            Assert.True(exchange.GSMStartUpdate(BitConverter.GetBytes(image.Length), out resultStr));
            byte frameNumber = 0;
            // All 2560 bytes must arrive whole at the unit.
            Assert.True(exchange.GSMSendUpdateData(image, 0, 1, 50, true, ref frameNumber));
            Assert.Equal(image, unit.GsmImage);
            Assert.Equal(3, frameNumber);
            Assert.Equal(100, progress.Last());
            Assert.DoesNotContain(-1, progress);

            // Without the unit there is no acknowledgement, so the send fails and the callback
            // gets a non-success result.
            unit.Detach();
            Assert.False(exchange.GSMSendUpdateData(image, 0, 1, 50, true, ref frameNumber));
            Assert.Equal(-1, progress.Last());
        }

        [Fact]
        public void AUnitPluggedInArrivesAndReachesItsRebootAndDiagnosticMode()
        {
            USBDeviceProvider_X21 provider = new USBDeviceProvider_X21();
            Device arrived = null, removed = null;
            provider.OnDeviceArrival += x => arrived = x;
            provider.OnDeviceRemoved += x => removed = x;
            provider.OpenProvider();
            try
            {
                Assert.True(Pump(() => provider.State == DeviceProvider.ProviderState.Connected));
                SimulatedX21Unit unit = SimulatedX21Unit.Attach("X21NG");
                // An insertion with an empty path makes the provider scan for the new unit.
                provider.ProcessUSBChanged(new USBChangedArgs(USBChangedArgs.Event.Insertion, ""));
                Assert.True(Pump(() => arrived != null));
                X21Device device = (X21Device)arrived;
                DeviceTask reboot = device.AddTask(Device.DataType.None, DeviceTask.Type.Reboot, DeviceTask.Trigger.Immidiatelly, 0, "Reboot", null, new byte[0],
                    Device.DataLocation.Undefined, null, 10000, false);
                Assert.True(Pump(() => reboot.State == DeviceTask.TaskState.Completed));
                Assert.Equal(1, unit.Restarts);

                device.Exchange.GoToDiagnosticMode();
                Assert.True(unit.DiagnosticMode);
                device.Exchange.ExitFromDiagnosticMode();
                Assert.False(unit.DiagnosticMode);

                unit.Detach();
                Assert.True(Pump(() => removed == device));
            }
            finally
            {
                provider.CloseProvider();
            }
        }

        [Fact]
        public void TheUnitIsRegisteredAndItsLabelPrintedFromTheMainWindow()
        {
            // The label template must sit in the test folder, where the printed file is written.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Labonnee.btw"), Path.Combine(dir, "Labonnee.btw"));
            SimulatedX21Unit.Attach("X21TM");
            X21Device device = Connect();
            using (RegistrationService service = new RegistrationService())
            {
                DeviceRegistration window = new DeviceRegistration();
                window.Show();
                Field<TextBox>(window, "textBoxConnectionString").Text = service.Url;
                Assert.True(window.OnDeviceSelected(device));
                Button button = Field<Button>(window, "buttonAction");

                button.PerformClick();
                // Waits until the first action has moved the button to the print step.
                Assert.True(Pump(() => button.Text == "5. พิมพ์ป้ายโทรศัพท์"));
                button.PerformClick();
                Assert.True(Pump(() => service.Answers.Length == 2));
                Assert.True(Pump(() => File.Exists(Path.Combine(dir, "Labonnee_temp.printed.txt"))));
                // The label carries the ESN without its leading "A0000": "A0000356938035643802"
                // gives "356938035643802".
                Assert.Contains("text2=356938035643802", File.ReadAllText(Path.Combine(dir, "Labonnee_temp.printed.txt")));
                window.Close();
            }
        }

        [Fact]
        public void TheFrameParserTakesWhatTheBuilderAssembledAndRefusesADamagedFrame()
        {
            X21USBExchange exchange = new X21USBExchange();
            MethodInfo getPacket = typeof(X21USBExchange).GetMethod("GetPacket", Private);
            Func<byte[], byte[]> parse = frame =>
            {
                // The frame is passed by reference, and Invoke writes the parsed packet back into
                // args[0].
                object[] args = { frame };
                return (bool)getPacket.Invoke(exchange, args) ? (byte[])args[0] : null;
            };

            // A request with no payload is three bytes.
            Assert.Equal(new byte[] { X21Tools.PREFIX_BYTE, 0x0E, 0 }, X21Tools.AssemblePacket(X21USBExchange.MessageType.MSG_TYPE_REQUEST_VERSION, new byte[0]));
            // Covers an empty payload, one byte, the values around 255 and a payload far larger
            // than one byte can count.
            foreach (int length in new[] { 0, 1, 254, 255, 40000 })
            {
                byte[] payload = Enumerable.Range(0, length).Select(x => (byte)x).ToArray();
                byte[] frame = X21Tools.AssemblePacket(X21USBExchange.MessageType.MSG_TYPE_DATA_FRAGMENT, payload);
                Assert.Equal(frame.Length, X21Tools.PacketLength(frame));
                // Trailing bytes must be ignored. The parser stops at the frame's own length and
                // returns 0xC0 followed by the payload.
                Assert.Equal(new byte[] { 0xC0 }.Concat(payload), parse(frame.Concat(new byte[7]).ToArray()));
                if (length > 0)
                {
                    // A single flipped bit must make the frame unreadable.
                    frame[frame.Length - 5] ^= 1;
                    Assert.Null(parse(frame));
                }
                // A frame one byte short must be refused.
                Assert.Null(parse(frame.Take(frame.Length - 1).ToArray()));
            }
        }
    }
}
