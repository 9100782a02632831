// Stand-in for the battery viewer's types (a battery pack's protocol info) that Processor.ToString
// looks for in a state's tag. Only their shape is here: no state of this program carries one.
namespace MelreLor
{
    public class BatteryViewer
    {
        public class PackTags
        {
            public Battery.CTS294Informer.InformerData sip;
        }
    }

    namespace Battery
    {
        public class CTS294Informer
        {
            public class InformerData
            {
                public ProtocolInfo protocolInfo;

                public class ProtocolInfo
                {
                    public FW_Revision fw_Revision;
                    public int protocol;

                    public class FW_Revision
                    {
                    }
                }
            }
        }
    }
}
