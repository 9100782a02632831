using System.Windows.Forms;

namespace MelreLor
{
    // The service panels the X21 models register (DevicesX21.cs). Until the X21 service pages
    // (X21ServiceControl_State.cs, ServiceControlX21.cs) are in the build, each is an empty page;
    // these declarations go when those files come in.
    internal class X21ServicePanel : UserControl
    {
        public X21ServicePanel(X21Device device)
        {
        }
    }

    internal class X21BT_NORSAVIAOneWarrior_ServiceControl_State : X21ServicePanel { public X21BT_NORSAVIAOneWarrior_ServiceControl_State(X21Device device) : base(device) { } }
    internal class PPD42NS_ButtonControl_State : X21ServicePanel { public PPD42NS_ButtonControl_State(X21Device device) : base(device) { } }
    internal class X21TM_ServiceControl_State : X21ServicePanel { public X21TM_ServiceControl_State(X21Device device) : base(device) { } }
    internal class X21NG_ServiceControl_State : X21ServicePanel { public X21NG_ServiceControl_State(X21Device device) : base(device) { } }
}
