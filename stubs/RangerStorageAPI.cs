// Stand-in for the vendor library RangerStorageAPI (not served by any registry): only
// ReportDevices.PortNameList, the ports that UsbNotification lists after a USB change. It hands
// on to the framework's list of serial ports.
using System.IO.Ports;

namespace RangerStorageAPI
{
    public static class ReportDevices
    {
        public static string[] PortNameList
        {
            get { return SerialPort.GetPortNames(); }
        }
    }
}
