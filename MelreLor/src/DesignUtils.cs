using System;
using System.Windows.Forms;
using System.Drawing;

namespace MelreLor
{
    public static class DesignUtils
    {
        /// <summary>
        /// One line per control, with children indented four spaces per level. Dock, Anchor and
        /// Visible appear only when they differ from None, Left|Top and true.
        /// </summary>
        public static string GetControlsInfo(Control control, string offset = "")
        {
            var info = $"{offset}Type='{control.GetType().Name}', Name='{control.Name}', Text='{control.Text}', Size='{control.Size}', Location='{control.Location}', ClientSize='{control.ClientSize}'{(control.Dock != DockStyle.None ? $", Dock={control.Dock}" : "")}{(control.Anchor != (AnchorStyles.Left | AnchorStyles.Top) ? $", Anchor={control.Anchor}" : "")}{(control.Visible ? "" : $", Visible={control.Visible}")}{Environment.NewLine}";
            if (control.HasChildren)
            {
                offset += "    ";
                foreach (Control child in control.Controls)
                {
                    info += GetControlsInfo(child, offset);
                }
            }
            return info;
        }
    }
}
