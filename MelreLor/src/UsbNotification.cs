/*
 * Registers a window for Windows device-interface notifications and turns USB arrival and removal
 * messages into the static USBChanged event. RegisterUsbDeviceNotification must be called with the
 * window's handle first. The form must then pass each message to WndProc, which raises the event
 * and then writes the port list from ReportDevices to the debug output. Only one notification
 * handle is stored, so UnregisterUsbDeviceNotification undoes only the most recent registration.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Diagnostics;
using RangerStorageAPI;

namespace MelreLor
{
    internal static class UsbNotification
    {
        public static event EventHandler<USBChangedArgs> USBChanged;

        private static readonly Guid GuidDevInterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private static IntPtr notificationHandle;

        [DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);
        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
        
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            Debug.WriteLine("RegisterUsbDeviceNotification");
            // dbcc_size must match the marshalled size of this struct, which includes the fixed
            // 255-character name buffer.
            DEV_BROADCAST_DEVICEINTERFACE dbcc = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = (uint)Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = 5,
                dbcc_reserved = 0,
                dbcc_classguid = GuidDevInterfaceUSBDevice,
                dbcc_name = string.Empty,
            };
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(dbcc));
            Marshal.StructureToPtr(dbcc, devBroadcastDeviceInterfaceBuffer, true);
            // Flags 0 names the recipient as a window handle, so notifications arrive as messages
            // to that window's WndProc.
            notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }
        public static void UnregisterUsbDeviceNotification()
        {
            UnregisterDeviceNotification(notificationHandle);
        }

        private static void GetUSBDevices()
        {
            foreach (string s in ReportDevices.PortNameList)
            {
                Debug.WriteLine("Port: {0}", s);
            }
        }

        public static void WndProc(ref Message m)
        {
            Debug.WriteLine("Windows Message: {0}", m.Msg); // 537 -  WM_DEVICECHANGE, 74 - WM_COPYDATA
            if ((m.Msg == 537) || (m.Msg == 74))
            {
                if (m.Msg == 537)
                {
                    Debug.WriteLine("Message.WParam: {0}", m.WParam);
                    // Only arrival and remove-complete raise the event, each with an empty
                    // LinkName; any other WParam code returns without further action.
                    switch ((int)m.WParam)
                    {
                        case DBT_DEVICEARRIVAL:
                            USBChanged.RaiseUSB(null, new USBChangedArgs(USBChangedArgs.Event.Insertion, string.Empty));
                            GetUSBDevices();
                            break;
                        case DBT_DEVICEREMOVECOMPLETE:
                            USBChanged.RaiseUSB(null, new USBChangedArgs(USBChangedArgs.Event.Removal, string.Empty));
                            GetUSBDevices();
                            break;
                        default:
                            return;
                    }
                }
                else if (m.Msg == 74)
                {
                    // WM_COPYDATA is only written to the debug output.
                    Debug.WriteLine("Message.WParam: {0}", m.WParam);
                }
            }
        }

        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public uint dbcc_size;
            public uint dbcc_devicetype;
            public uint dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// The name is marshalled inline as a fixed 255-character Unicode buffer, which sets
            /// the size reported in dbcc_size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        /// <summary>
        /// Calls the handler only when it has subscribers, so raising the event with no listeners
        /// does nothing. The handler runs at once on the caller's thread, which for WndProc is the
        /// window's message thread.
        /// </summary>
        public static void RaiseUSB<T>(this EventHandler<T> handler, object sender, T args)
            where T : EventArgs
        {
            if (handler != null)
            {
                Debug.WriteLine("RaiseUSB");
                handler(sender, args);
            }
        }
    }

    public class USBChangedArgs : EventArgs
    {
        public enum Event
        {
            Insertion,
            Removal
        }

        /// <summary>
        /// Both properties are set only by the constructor.
        /// </summary>
        public Event EventType { get; private set; }
        public string LinkName { get; private set; }

        public USBChangedArgs(Event eventType, string linkName)
        {
            EventType = eventType;
            LinkName = linkName;
        }
    }
}
