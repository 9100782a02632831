using System.Linq;
using System.Windows.Forms;

namespace MotorLoader2_online
{
    static class ControlExtensions
    {
        /// <summary>
        /// Scrolls an auto-scrolling panel so that its lowest child is in view.
        /// </summary>
        public static void ScrollToBottom(this Panel panel)
        {
            Control last = panel.Controls.Cast<Control>().OrderBy(c => c.Bottom).LastOrDefault();
            if (last != null)
            {
                panel.ScrollControlIntoView(last);
            }
        }
    }
}
