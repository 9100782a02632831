using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// A double-buffered ListView whose cells can hold controls. An embedded control is a child of
    /// the list and covers its cell (column, row) in the details view.
    /// </summary>
    public class ListViewNF : ListView
    {
        /// <summary>
        /// Keyed by control, so adding a control that is already embedded moves it to the new cell
        /// instead of adding it twice.
        /// </summary>
        private readonly Dictionary<Control, Point> embeddedControls = new Dictionary<Control, Point>();

        public ListViewNF()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public void AddEmbeddedControl(Control control, int column, int row)
        {
            embeddedControls[control] = new Point(column, row);
            Controls.Add(control);
            PlaceEmbeddedControls();
        }

        public IEnumerable<Control> GetEmbeddedControls(int column, int row)
        {
            return embeddedControls.Where(x => x.Value == new Point(column, row)).Select(x => x.Key).ToArray();
        }

        private void PlaceEmbeddedControls()
        {
            foreach (KeyValuePair<Control, Point> cell in embeddedControls)
            {
                // A cell past the current rows or columns is skipped, and its control keeps its
                // old bounds until a later layout.
                if (cell.Value.Y >= Items.Count || cell.Value.X >= Columns.Count)
                    continue;
                Rectangle row = GetItemRect(cell.Value.Y);
                // The left edge is the row's left plus the widths of the columns before X. With
                // widths 100 and 80, column 2 starts at row.Left + 180.
                int left = row.Left + Columns.Cast<ColumnHeader>().Take(cell.Value.X).Sum(x => x.Width);
                cell.Key.Bounds = new Rectangle(left, row.Top, Columns[cell.Value.X].Width, row.Height);
            }
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            // Called after the base call so the new column width is already in Columns.
            PlaceEmbeddedControls();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            PlaceEmbeddedControls();
        }
    }
}
