// Stand-in for the wyDay.Controls.SplitButton control (not served by any package registry): a
// Button whose right part, while ShowSplit is on, drops down SplitMenuStrip instead of clicking.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace wyDay.Controls
{
    public class SplitButton : Button
    {
        private const int SplitWidth = 18;
        private bool splitPressed;

        public bool ShowSplit { get; set; }
        public ContextMenuStrip SplitMenuStrip { get; set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            splitPressed = ShowSplit && SplitMenuStrip != null && e.X >= Width - SplitWidth;
            base.OnMouseDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            if (splitPressed)
                SplitMenuStrip.Show(this, 0, Height);
            else
                base.OnClick(e);
            splitPressed = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowSplit)
                return;
            int x = Width - SplitWidth, y = Height / 2;
            e.Graphics.DrawLine(SystemPens.ButtonShadow, x, 4, x, Height - 5);
            e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x + 5, y - 2), new Point(x + 13, y - 2), new Point(x + 9, y + 2) });
        }
    }
}
