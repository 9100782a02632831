using System;
using System.Linq;

namespace MelreLor
{
    public static class RobokitPatches
    {
        /// <summary>
        /// Reads the Intel-HEX records (lines starting with ':') of a patched text into bytes, with
        /// the address of the first data record. Other lines are passed over, so a text without
        /// records gives no bytes and address 0.
        /// </summary>
        public static byte[] ProcessPatched(string text, out uint startAddress)
        {
            var records = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.TrimStart().StartsWith(":"));
            return Utils.IntelHexToByteArray(string.Join("\n", records), out startAddress);
        }
    }
}
