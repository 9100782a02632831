using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace MelreLor
{
    public static class Utils
    {
        public static T DataToStruct<T>(byte[] data, int offset)
        {
            int objsize = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(objsize);
            Marshal.Copy(data, offset, ptr, objsize);
            T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return result;
        }

        //not very effective with big structures
        public static byte[] StructToData<T>(T str)
        {
            int objsize = Marshal.SizeOf(typeof(T));
            byte[] ret_val = new byte[objsize];
            IntPtr ptr = Marshal.AllocHGlobal(objsize);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, ret_val, 0, objsize);
            Marshal.FreeHGlobal(ptr);
            return ret_val;
        }

        public static int GetStructSize<T>()
        {
            return Marshal.SizeOf(typeof(T));
        }

        public static string ByteArrayToString(byte[] ba, bool useSpaces = true)
        {
            string hex = BitConverter.ToString(ba);
            return useSpaces ? hex.Replace("-", " ") : hex.Replace("-", "");
        }

        /// <summary>
        /// Dumps values numbersPerLine to a row, each followed by a space, with a newline after
        /// every full row. Example: five bytes, four per line, hex with indexes give "00: 01 02 03
        /// 04 ", a newline, then "01: 05 ". numbersPerLine 0 divides by zero.
        /// </summary>
        public static string ByteArrayToString(byte[] data, bool hexOutput, uint numbersPerLine, bool lineIndexes)
        {
            string ret = "";
            uint lineColumn = 0;
            for (uint i = 0; i < data.Length; i++)
            {
                if (lineColumn == 0)
                {
                    uint line = i / numbersPerLine;
                    if (lineIndexes)
                    {
                        ret += hexOutput ? line.ToString("X2") : line.ToString();
                        ret += ": ";
                    }
                }
                {
                    ret += hexOutput ? data[i].ToString("X2") : data[i].ToString();
                    ret += " ";
                }
                if (lineColumn == (numbersPerLine - 1))
                {
                    ret += Environment.NewLine;
                }
                lineColumn = ++lineColumn >= numbersPerLine ? 0 : lineColumn;
            }
            return ret;
        }

        /// <summary>
        /// "0x1A" and "1A" are read as hex, so both give 26.
        /// </summary>
        public static uint X2UInt32(string hex)
        {
            hex = hex.Trim();
            return Convert.ToUInt32(hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? hex.Substring(2) : hex, 16);
        }

        public static System.Drawing.Graphics GetGraphics(System.Windows.Forms.Control control)
        {
            return control.CreateGraphics();
        }

        public static void SetPortableSettingsProvider()
        {
            PortableSettingsProvider.ApplyProvider(Properties.Settings.Default);
        }

        /// <summary>
        /// Odd lengths get a leading '0', so "ABC" gives {0x0A, 0xBC}. Spaces or non-hex characters
        /// throw FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
                hex = '0' + hex;
            return Enumerable.Range(0, hex.Length / 2).Select(x => Convert.ToByte(hex.Substring(x * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Same pairing as StringToByteArray, so each entry holds only 0..255.
        /// </summary>
        public static ushort[] StringToUshortArray(string hex)
        {
            if (hex.Length % 2 == 1)
                hex = '0' + hex;
            return Enumerable.Range(0, hex.Length / 2).Select(x => Convert.ToUInt16(hex.Substring(x * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Values above 0xFF print more than two digits, e.g. {0x7E8, 0x03} gives "7E8 03". An
        /// empty array throws from Aggregate.
        /// </summary>
        public static string UshortArrayToString(ushort[] ba)
        {
            return ba.Select(x => x.ToString("X2")).Aggregate((x, y) => $"{x} {y.Replace(" ", "")}");
        }

        public static T[] ConcatArrays<T>(params T[][] p)
        {
            var position = 0;
            var outputArray = new T[p.Sum(a => a.Length)];
            foreach (var curr in p)
            {
                Array.Copy(curr, 0, outputArray, position, curr.Length);
                position += curr.Length;
            }
            return outputArray;
        }

        public static bool IsArraysEqual(byte[] first, byte[] second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort SwapBytes(ushort x)
        {
            return (ushort)((ushort)((x & 0xff) << 8) | ((x >> 8) & 0xff));
        }

        /// <summary>
        /// Low byte first: bytes 34 12 give 0x1234.
        /// </summary>
        public static ushort GetUInt16LE(byte[] data, uint offset)
        {
            return (ushort)(data[offset + 1] * 256 + data[offset + 0]);
        }

        public static short GetInt16LE(byte[] data, uint offset)
        {
            return (short)GetUInt16LE(data, offset);
        }

        public static void SetUInt16LE(byte[] data, uint offset, ushort value)
        {
            data[offset + 0] = (byte)((value >> 0) & 0xFF);
            data[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        public static uint GetUInt32LE(byte[] data, uint offset)
        {
            // The sum is built in int and wraps for a top byte of 0x80 or more. The uint cast
            // restores the value because arithmetic is unchecked by default.
            return (uint)(data[offset + 3] * 16777216 + data[offset + 2] * 65536 + data[offset + 1] * 256 + data[offset + 0]);
        }

        public static uint GetUInt32(this byte[] data, int offset)
        {
            return GetUInt32LE(data, (uint)offset);
        }

        public static int GetInt32(this byte[] data, int offset)
        {
            return (int)GetUInt32LE(data, (uint)offset);
        }

        public static int ToInt32(this string text)
        {
            return int.Parse(text);
        }

        /// <summary>The enum value's Description attribute, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            System.ComponentModel.DescriptionAttribute description = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(
                value.GetType().GetField(value.ToString()), typeof(System.ComponentModel.DescriptionAttribute));
            return description?.Description ?? value.ToString();
        }

        /// <summary>Date and time, with seconds when withSeconds: 01.05.2024 12:30(:15).</summary>
        public static string FormatFullTime(this DateTime time, bool withSeconds)
        {
            return time.ToString(withSeconds ? "dd.MM.yyyy HH:mm:ss" : "dd.MM.yyyy HH:mm");
        }

        public static double MeasureDisplayStringWidth(System.Drawing.Graphics graphics, string text, System.Drawing.Font font)
        {
            return graphics.MeasureString(text, font).Width;
        }

        public static byte[] GetBytes<T>(this T str) where T : struct
        {
            return StructToData(str);
        }

        /// <summary>
        /// The number held little-endian at offset in the size of type, as that type; bytes past
        /// the end count as zero. E.g. {0x05, 0x01} at 0 as float gives 261f.
        /// </summary>
        public static object ToType(this byte[] data, Type type, int offset)
        {
            ulong value = 0;
            for (int i = Math.Min(data.Length, offset + Marshal.SizeOf(type)) - 1; i >= offset; i--)
                value = value << 8 | data[i];
            return Convert.ChangeType(value, type);
        }

        /// <summary>The bitLength bits of value from bitOffset up, e.g. 6f, 1, 2 gives 3f.</summary>
        public static float SplitAndReassemble(this float value, int bitOffset, int bitLength)
        {
            return ((int)value).SplitAndReassemble(bitOffset, bitLength);
        }

        public static int SplitAndReassemble(this int value, int bitOffset, int bitLength)
        {
            return (value >> bitOffset) & (int)((1L << bitLength) - 1);
        }

        public static void SetUInt32LE(byte[] data, uint offset, uint value)
        {
            data[offset + 0] = (byte)((value >> 0) & 0xFF);
            data[offset + 1] = (byte)((value >> 8) & 0xFF);
            data[offset + 2] = (byte)((value >> 16) & 0xFF);
            data[offset + 3] = (byte)((value >> 24) & 0xFF);
        }

        public static float GetFloatLE(byte[] data, uint offset)
        {
            return BitConverter.ToSingle(new byte[4] { data[offset + 0], data[offset + 1], data[offset + 2], data[offset + 3] }, 0);
        }

        public static DateTime GetDateTimeUTC32LE(byte[] data, uint offset)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(GetUInt32LE(data, offset)).ToUniversalTime();
        }

        /// <summary>
        /// Only type-0 records are kept, appended in file order whatever their addresses. Text
        /// after ';' is ignored, and the first character of each line is dropped unchecked.
        /// </summary>
        public static byte[] IntelHexToByteArray(string hexData, out uint startAddress)
        {
            startAddress = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                // iterate through lines
                string[] lines = hexData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string source in lines)
                {
                    // strip off any comments
                    int semicolon = source.IndexOf(';');

                    // trim of leading & trailing whitespace
                    string line = source.Substring(0, semicolon >= 0 ? semicolon : source.Length).Trim();

                    // ignore empty lines
                    if (line.Length == 0) continue;

                    // convert line to byte array, and get byte count and packet type
                    byte[] bytes = StringToByteArray(line.Substring(1));
                    int byteCount = bytes[0];
                    byte packetType = bytes[3];

                    // process data records - all others are ignored
                    switch (packetType)
                    {
                        case 0:
                            startAddress = (startAddress == 0 ? SwapBytes(GetUInt16LE(bytes, 1)) : startAddress);
                            stream.Write(bytes, 4, byteCount);
                            break;
                    }
                }

                return stream.ToArray();
            }
        }
    }
}
