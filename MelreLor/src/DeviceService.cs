using System;
using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// The service window of one device. The device registers its service panels through
    /// CreateUnopenableService; each becomes a tab holding an instance of the panel type built
    /// with the device.
    /// </summary>
    public class DeviceService : Form
    {
        private readonly TabControl tabControl;

        public Device Device { get; private set; }

        public DeviceService(Device device)
        {
            Device = device;
            Text = device.ToString();
            Width = 800;
            Height = 600;
            tabControl = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(tabControl);
            device.CreateServicePanel(this);
        }

        /// <summary>
        /// The registration (data type code, mask, flag and priority) is kept in the tab's Tag.
        /// </summary>
        public void CreateUnopenableService(string name, int dataTypeCode, int mask, bool flag, Type panelType, Device.Priority priority)
        {
            Control panel = (Control)Activator.CreateInstance(panelType, Device);
            panel.Dock = DockStyle.Fill;
            TabPage page = new TabPage(name) { Tag = Tuple.Create((Device.DataType)dataTypeCode, mask, flag, priority) };
            page.Controls.Add(panel);
            tabControl.TabPages.Add(page);
        }
    }
}
