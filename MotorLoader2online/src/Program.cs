using System;
using System.Linq;
using System.Windows.Forms;

namespace MotorLoader2_online
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // With "export" the FAQ constructor refreshes the offline file and sets the exit code;
            // the window is then not shown.
            FAQ faq = new FAQ();
            if (!args.Contains("export"))
            {
                Application.Run(faq);
            }
        }
    }
}
