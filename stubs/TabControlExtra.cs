// Stand-in for the TradeWright.UI.Forms.TabControlExtra control (not served by any package
// registry): a plain TabControl under the name the forms use.
using System.Windows.Forms;

namespace TradeWright.UI.Forms
{
    public class TabControlExtra : TabControl
    {
    }
}
