using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace MelreLor
{
  public delegate void SendDataProgress(TransferResult result, double progress);

  public enum TransferResult { Success, Error }

  public enum TransferDirection { UsbToPc }

  /// <summary>
  /// Keeps what passes the link, one line per message.
  /// </summary>
  public class LogListener
  {
    readonly StringBuilder log = new StringBuilder();

    public void HookHIDReport(TransferDirection direction, byte[] data, TransferResult result)
    {
      lock (log)
        log.AppendLine(direction + " " + result + ": " + Encoding.UTF8.GetString(data));
    }

    public void Write(Stream stream)
    {
      byte[] data;
      lock (log)
        data = Encoding.UTF8.GetBytes(log.ToString());
      stream.Write(data, 0, data.Length);
    }

    public void Clear()
    {
      lock (log)
        log.Clear();
    }
  }

  /// <summary>
  /// The unit's settings: blobs of a UInt16 type, a UInt32 length and that many bytes, one after
  /// another; a blob's bytes are "name=value" lines.
  /// </summary>
  public class SettingsModule
  {
    public class Blob
    {
      public enum State { NeedProcessing, Processed, NonProcessed }

      public struct BlobHeader
      {
        public ushort Type;
        public uint Length;
      }

      public BlobHeader Header;
      public byte[] Settings;
    }

    public List<Blob> Blobs = new List<Blob>();

    public void Parse(byte[] data)
    {
      using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
        while (br.BaseStream.Position < data.Length)
        {
          Blob blob = new Blob { Header = new Blob.BlobHeader { Type = br.ReadUInt16(), Length = br.ReadUInt32() } };
          blob.Settings = br.ReadBytes((int)blob.Header.Length);
          Blobs.Add(blob);
        }
    }

    public override string ToString()
    {
      return string.Concat(Blobs.Select(x => Encoding.UTF8.GetString(x.Settings)));
    }

    /// <summary>
    /// The settings image of the text, as one blob.
    /// </summary>
    public static byte[] Assemble(string settings)
    {
      byte[] text = Encoding.UTF8.GetBytes(settings);
      return BitConverter.GetBytes((ushort)1).Concat(BitConverter.GetBytes((uint)text.Length)).Concat(text).ToArray();
    }
  }

  /// <summary>
  /// The transport's side of the exchange: the bytes a transport receives go to OnByteReceived,
  /// which hands each whole frame on to AddUnprocessedData (bytes outside a frame, such as report
  /// padding, are dropped), or into the ring buffer when OnByteReceived is unset.
  /// </summary>
  public partial class X21USBExchange
  {
    protected byte[] buffer = new byte[0x1000];
    protected int head;
    protected int tail;
    protected Stopwatch sw = Stopwatch.StartNew();
    protected Action<byte> OnByteReceived;

    public LogListener LogListenerUart;

    List<byte> frame = new List<byte>();

    void ReceiveByte(byte data)
    {
      if (frame.Count > 0 || data == X21Tools.PREFIX_BYTE)
        frame.Add(data);
      if (frame.Count > 0 && frame.Count == X21Tools.PacketLength(frame))
      {
        AddUnprocessedData(frame.ToArray());
        frame.Clear();
      }
    }

    /// <summary>
    /// Checks the frame data starts with and leaves its type followed by its payload.
    /// </summary>
    bool GetPacket(ref byte[] data)
    {
      int length = X21Tools.PacketLength(data);
      if (data[0] != X21Tools.PREFIX_BYTE || length == 0 || length > data.Length)
        return false;
      int start = data[2] < 0xFF ? 3 : 5;
      int size = length - start - (length > start ? 4 : 0);
      byte[] packet = new byte[size + 1];
      packet[0] = data[1];
      Array.Copy(data, start, packet, 1, size);
      if (size > 0 && BitConverter.ToUInt32(data, start + size) != X21Tools.CRC32(packet, 1, size))
        return false;
      data = packet;
      return true;
    }

    byte[] GetPacketString(byte[] data, MessageType messageType)
    {
      return X21Tools.AssemblePacket(messageType, data);
    }

    class Packet
    {
      public byte type;
      public byte[] payload;

      public Packet(byte[] packet)
      {
        type = packet[0];
        payload = packet.Skip(1).ToArray();
      }
    }
  }
}
