using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// A dialog that runs a CAN job on an X21 unit (the unit's command of that name) when Start is
    /// pressed, shows the unit's answer and keeps it in the device's CAN log.
    /// </summary>
    public class X21CANJobForm : Form
    {
        private readonly X21Device device;
        private readonly string command;
        private readonly Label labelResult = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        protected X21CANJobForm(X21Device device, string title, string command)
        {
            this.device = device;
            this.command = command;
            Text = title;
            ClientSize = new Size(320, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Button buttonStart = new Button { Text = "Запуск", Dock = DockStyle.Bottom };
            buttonStart.Click += (sender, e) => Run();
            Controls.Add(labelResult);
            Controls.Add(buttonStart);
        }

        private void Run()
        {
            string answer = device.WriteInternalCommand(command);
            labelResult.Text = answer ?? "Нет ответа";
            if (answer != null)
                device.LogListener.HookHIDReport(TransferDirection.UsbToPc, Encoding.UTF8.GetBytes(command + ": " + answer), TransferResult.Success);
        }
    }

    public class CANSearchSpeed : X21CANJobForm
    {
        public CANSearchSpeed(X21Device device) : base(device, "Поиск скорости CAN", "CanSpeedSearch")
        {
        }
    }

    public class CANTest : X21CANJobForm
    {
        public CANTest(X21Device device) : base(device, "Тест CAN", "CanTest")
        {
        }
    }
}
