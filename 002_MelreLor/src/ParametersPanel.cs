using System.Windows.Forms;
using Xml2CSharp;
using Utils;

namespace MelreLor
{
    public partial class ParametersPanel : UserControl
    {
    }
}
