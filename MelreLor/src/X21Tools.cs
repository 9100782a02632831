using System.Collections.Generic;
using System.IO;

namespace MelreLor
{
  public static class X21Tools
  {
    /// <summary>
    /// Frame layout, both ways: PREFIX_BYTE, the message type, the payload length (one byte below
    /// 0xFF, else 0xFF and a UInt16), the payload and, after a payload, its CRC32; all
    /// little-endian. A request without payload is thus the 3 bytes PREFIX_BYTE, type, 0.
    /// </summary>
    public const byte PREFIX_BYTE = 0x7E;

    public static byte[] AssemblePacket(X21USBExchange.MessageType type, byte[] payload)
    {
      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter bw = new BinaryWriter(ms))
      {
        bw.Write(PREFIX_BYTE);
        bw.Write((byte)type);
        if (payload.Length < 0xFF)
          bw.Write((byte)payload.Length);
        else
        {
          bw.Write((byte)0xFF);
          bw.Write((ushort)payload.Length);
        }
        bw.Write(payload);
        if (payload.Length > 0)
          bw.Write(CRC32(payload, 0, payload.Length));
        return ms.ToArray();
      }
    }

    /// <summary>
    /// The length of the frame that packet starts with, or 0 while its header is incomplete.
    /// </summary>
    public static int PacketLength(IList<byte> packet)
    {
      if (packet.Count < 3 || (packet[2] == 0xFF && packet.Count < 5))
        return 0;
      int length = packet[2] < 0xFF ? packet[2] : packet[3] | packet[4] << 8;
      return (packet[2] < 0xFF ? 3 : 5) + length + (length > 0 ? 4 : 0);
    }

    static uint[] CRC32Init()
    {
      uint[] res = new uint[256];
      for (uint i = 0; i < 256; ++i)
      {
        uint x = i;
        for (int j = 0; j < 8; ++j)
          x = (x >> 1) ^ ((x & 1) == 0 ? 0 : 0xEDB88320);
        res[i] = x;
      }
      return res;
    }

    /// <summary>
    /// This is standard CRC-32 (reflected 0xEDB88320, initial value and final XOR 0xFFFFFFFF);
    /// "123456789" gives 0xCBF43926.
    /// </summary>
    public static uint CRC32(byte[] data, int offset, int length)
    {
      uint x = 0xFFFFFFFF;
      uint[] CRC32InitArray = CRC32Init();
      unsafe
      {
        fixed (byte* pdata = data)
        {
          // No bounds check is made, so offset + length must not exceed data.Length.
          byte* p = pdata + offset;
          for (int i = 0; i < length; ++i)
          {
            x = CRC32InitArray[(x ^ *p) & 0xFF] ^ (x >> 8);
            p++;
          }
        }
      }
      return x ^ 0xFFFFFFFF;
    }
  }
}
