using System.Windows.Forms;

namespace MelreLor
{
    /// <summary>
    /// A graph of the car's data. The service panels declare one and show none yet.
    /// </summary>
    public class CarDataGraphControl : UserControl
    {
    }
}
