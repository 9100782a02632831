using System;

namespace MelreLor
{
    /// <summary>
    /// Identity helpers shared by devices and providers.
    /// </summary>
    public static class DeviceInfoProvider
    {
        /// <summary>
        /// The exchange time of a device that has not exchanged yet.
        /// </summary>
        public static readonly DateTime EmptyTimestamp = DateTime.MinValue;

        /// <summary>
        /// The GUID bytes as upper-case hex text, e.g. {0x01, 0xAB} gives "01AB"; null stays null.
        /// </summary>
        public static string GUIDToString(byte[] guid)
        {
            return guid == null ? null : BitConverter.ToString(guid).Replace("-", "");
        }
    }
}
