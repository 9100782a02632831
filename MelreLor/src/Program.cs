using System;
using System.Windows.Forms;

namespace MelreLor
{
    static partial class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Must run before FormMain is created, so settings read while it is built come from
            // the XML file.
            Utils.SetPortableSettingsProvider();
            Application.Run(new FormMain());
        }
    }
}
