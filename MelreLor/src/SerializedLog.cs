using System.Runtime.InteropServices;

namespace MelreLor
{
    /// <summary>
    /// A .xmldata log: a UInt32 item count, then that many Items back to back (optionally zlib
    /// compressed behind a "BAZ1" marker).
    /// </summary>
    public static class SerializedLog
    {
        /// <summary>
        /// One CAN frame: timestamp in seconds, channel, ID, data length, eight data bytes and the
        /// CANHacker 4.0 flag ('R', 'T' or 0). Sequential with default packing, 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Item
        {
            public double timestamp;
            public uint chIndex;
            public uint id;
            public uint length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
            public byte flags;
        }
    }
}
