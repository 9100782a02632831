// Stand-in for the wyDay.Controls.SplitButton control (not served by any package registry): a
// Button whose right part, when ShowSplit is set, opens its SplitMenuStrip instead of clicking.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace wyDay.Controls
{
    public class SplitButton : Button
    {
        const int SplitWidth = 18;
        bool onSplit;

        public bool ShowSplit { get; set; }
        public ContextMenuStrip SplitMenuStrip { get; set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            onSplit = ShowSplit && SplitMenuStrip != null && e.X >= Width - SplitWidth;
            base.OnMouseDown(e);
            if (onSplit)
                SplitMenuStrip.Show(this, 0, Height);
        }

        protected override void OnClick(EventArgs e)
        {
            if (!onSplit)
                base.OnClick(e);
            onSplit = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowSplit)
                return;
            int x = Width - SplitWidth, y = Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, x, 4, x, Height - 4);
            e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x + 5, y - 2), new Point(x + 13, y - 2), new Point(x + 9, y + 2) });
        }
    }
}
