using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace MelreLor.Tests
{
    public class SettingsPersistenceTests
    {
        [Fact]
        public void SavedSettingsAreReadBackFromTheXmlFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melrelor-settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string old = Environment.CurrentDirectory;
            // A fresh current directory, so the settings file is missing at the start.
            Environment.CurrentDirectory = dir;
            try
            {
                Utils.SetPortableSettingsProvider();
                // Values another test class loaded before the provider was set are read again.
                Properties.Settings.Default.Reload();
                var settings = Properties.Settings.Default;
                string file = new PortableSettingsProvider().ApplicationSettingsFile;

                // A missing file is created with the defaults.
                Assert.Equal("ImmoControl.xml", settings.CommonXmlFileName);
                Assert.False(settings.AutoConnect);
                Assert.True(File.Exists(file));
                Assert.Equal("ImmoControl.xml", XDocument.Load(file).Root.Element("CommonXmlFileName").Value);

                settings.AutoConnect = true;
                settings.Login = "driver";
                settings.SelectedUser = 3;
                settings.Save();

                // A new instance with the provider applied reads the file, not the values Default
                // holds in memory.
                var fresh = new Properties.Settings();
                PortableSettingsProvider.ApplyProvider(fresh);
                Assert.True(fresh.AutoConnect);
                Assert.Equal("driver", fresh.Login);
                // SelectedUser is a ushort, so the expected value needs the cast to compare equal.
                Assert.Equal((ushort)3, fresh.SelectedUser);
                Assert.Equal("ImmoControl.xml", fresh.CommonXmlFileName);
            }
            finally
            {
                // The saved account would stay in memory for the next test class's main window.
                Properties.Settings.Default.Reset();
                Environment.CurrentDirectory = old;
            }
        }
    }
}
