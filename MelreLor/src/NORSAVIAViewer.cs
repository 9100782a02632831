using System;
using System.Diagnostics;
using System.IO;

namespace MelreLor
{
    public static class NORSAVIAViewer
    {
        /// <summary>
        /// Opens the folder that holds the settings file in the system's file manager.
        /// </summary>
        public static void OpenInternalStorageFolder()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(new PortableSettingsProvider().ApplicationSettingsFile));
            string fileManager = Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : "explorer.exe";
            Process.Start(fileManager, "\"" + folder + "\"");
        }
    }
}
