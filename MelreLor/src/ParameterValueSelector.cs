using System.Windows.Forms;

namespace MelreLor
{
    public partial class ParameterValueSelector : UserControl
    {
        /// <summary>
        /// Each value row is added at the same place, under the buttons. This moves the row just
        /// added below the rows already in its column, height lower than the last of them.
        /// </summary>
        private void decrementPanelLocation(int height)
        {
            Control row = panelValues.Controls[panelValues.Controls.Count - 1];
            foreach (Control other in panelValues.Controls)
            {
                if (other != row && other.Left == row.Left && other.Top + height > row.Top)
                    row.Top = other.Top + height;
            }
        }
    }
}
