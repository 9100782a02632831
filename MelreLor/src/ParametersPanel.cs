using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    public partial class ParametersPanel : UserControl
    {
    }
}
