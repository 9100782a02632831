namespace MelreLor
{
  public static class X21Tools
  {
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
