using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

#if USE_USBHIDDRIVER
using USBHIDDRIVER;
#else
using HidLibrary;
#endif

namespace MelreLor
{
  public partial class X21USBExchange
  {
    public string Name { get; private set; }

    public X21USBExchange()
    {
      unprocessedData = new List<byte>();
      unprocessedDataLocker = new object();
      OnByteReceived = ReceiveByte;
    }

    public virtual bool Connect(string name)
    {
      return true;
    }

    public virtual bool IsConnected() { return true; }

    public virtual void Disconnect() { }

    public virtual void Write(byte[] data) { }

    #region Unprocessed Reports

    List<byte> unprocessedData;
    object unprocessedDataLocker;

    public void AddUnprocessedData(byte[] data)
    {
      lock (unprocessedDataLocker)
      {
        unprocessedData.AddRange(data);
      }
    }

    public byte[] GetUnprocessedData()
    {
      if (unprocessedData.Count == 0)
        return null;

      byte[] data;
      lock (unprocessedDataLocker)
      {
        data = unprocessedData.ToArray();
        unprocessedData.Clear();
      }

      return data;
    }

    #endregion

    public byte[] GetFWVersion()
    {
      byte[] buffer = this.Exchange(MessageType.MSG_TYPE_REQUEST_VERSION, null, 0x08, 5);
      if (buffer != null)
      {
        byte[] data = new byte[buffer.Length - 0x08];
        Buffer.BlockCopy(buffer, 0x08, data, 0, data.Length);
        return data;
      }
      return null;
    }

    public bool GetSettings(out string settingsStr, out byte[] settingsDatabase)
    {
      byte[] buffer = this.Exchange(MessageType.MSG_TYPE_REQUEST_SETTINGS, null, 0x08, 5);
      if (buffer != null)
      {
        if (buffer.Length == 5 && buffer[4] == 0)
        {
          settingsStr = null;
          settingsDatabase = new byte[1] { 0x00 };
        }
        else
        {
          byte[] data = new byte[buffer.Length - 0x08];
          Buffer.BlockCopy(buffer, 0x08, data, 0, data.Length);
          SettingsModule module = new SettingsModule();
          module.Parse(data);
          settingsStr = module.ToString();

          using (MemoryStream ms = new MemoryStream())
          using (BinaryWriter bw = new BinaryWriter(ms))
          {
            foreach (SettingsModule.Blob blob in module.Blobs)
            {
              bw.Write(blob.Header.Type);
              uint length = blob.Header.Length;
              byte settingStatus = blob.Settings[0] >= (byte)SettingsModule.Blob.State.NeedProcessing ? (byte)SettingsModule.Blob.State.Processed : (byte)SettingsModule.Blob.State.NonProcessed;
              bw.Write(++length);
              bw.Write(settingStatus);
              bw.Write(blob.Settings);
            }
            settingsDatabase = ms.ToArray();
          }
        }
        return true;
      }

      settingsStr = null;
      settingsDatabase = null;
      return false;
    }

    public byte[] Exec(byte[] req)
    {
      return Exchange(MessageType.MSG_TYPE_REQUEST_EXEC, req, 0, 5);
    }

    public byte[] GetStatus()
    {
      byte[] buffer = Exchange(MessageType.MSG_TYPE_REQUEST_STATUS, null, 0x08, 5);
      if (buffer != null)
      {
        byte[] data = new byte[buffer.Length - 0x08];
        Buffer.BlockCopy(buffer, 0x08, data, 0, data.Length);
        return data;
      }
      return null;
    }

    public byte[] GetStatusEx(byte[] req)
    {
      byte[] buffer = Exchange(MessageType.MSG_TYPE_REQUEST_STATUS_EX, req, 0x08, 5);
      if (buffer != null)
      {
        byte[] data = new byte[buffer.Length - 0x08];
        Buffer.BlockCopy(buffer, 0x08, data, 0, data.Length);
        return data;
      }
      return null;
    }

    public byte[] GetSettings()
    {
      byte[] buffer = this.Exchange(MessageType.MSG_TYPE_REQUEST_SETTINGS, null, 0x08, 6);
      if (buffer != null)
      {
        byte[] data = new byte[buffer.Length - 0x08];
        Buffer.BlockCopy(buffer, 0x08, data, 0, data.Length);
        return data;
      }
      return null;
    }

    /// <summary>
    /// The unit's log, read in a log session: prepare, then its ranges by index (UInt16) until an
    /// empty one, then finish; null when the unit does not answer.
    /// </summary>
    public byte[] GetLog()
    {
      if (Exchange(MessageType.MSG_TYPE_REQUEST_LOG_PREPARE, null, 0, 5) == null)
        return null;
      List<byte> log = new List<byte>();
      byte[] range;
      for (ushort index = 0; (range = Exchange(MessageType.MSG_TYPE_REQUEST_LOG, BitConverter.GetBytes(index), 0, 5)) != null && range.Length > 0; index++)
        log.AddRange(range);
      Exchange(MessageType.MSG_TYPE_REQUEST_LOG_FINISH, null, 0, 5);
      return range == null ? null : log.ToArray();
    }

    public void BeginFWUpdate(byte[] data)
    {
      SendData(data);
    }

    public void BeginWaveUpdate(byte[] data)
    {
      SendData(data);
    }

    public void BeginSettingsUpdate(byte[] data)
    {
      SendData(data);
    }

    public void BeginRescueFWUpdate(byte[] data)
    {
      SendData(data);
    }

    public SendDataProgress SendDataProgressCallback;

    double lastProgress;

    void SendDataProgressSuccess(double progress)
    {
      if (SendDataProgressCallback != null && (int)progress > lastProgress)
      {
        SendDataProgressCallback(TransferResult.Success, lastProgress = (int)progress);
      }
    }

    void SendDataProgressError()
    {
      if (SendDataProgressCallback != null)
      {
        SendDataProgressCallback(TransferResult.Error, lastProgress);
      }
    }

    public bool SendData(byte[] data)
    {
      lastProgress = -1;

      if ((uint)data.Length <= 32768)
        return SendDataFragment(0, data);

      SendDataProgressSuccess(0);

      #region SendBeginUpdate

      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter bw = new BinaryWriter(ms))
      {
        bw.Write((uint)data.Length);

        byte[] answer = this.Exchange((MessageType)data[2], ms.ToArray(), 8, 10);
        if (answer == null)
        {
          SendDataProgressError();
          return false;
        }
        uint index = answer.GetUInt32(8);
        if (index != 0)
        {
          SendDataProgressError();
          return false;
        }
        Thread.Sleep(20);
      }
      #endregion

      uint position = 0;
      while (position < data.Length)
      {
        uint length = 32768;
        if (data.Length - position < 32768)
          length = (uint)data.Length - position;

        byte[] fragment = new byte[length];
        Array.Copy(data, position, fragment, 0, (int)length);

        if (!SendDataFragment(position, fragment))
        {
          SendDataProgressError();
          return false;
        }

        position += length;
        SendDataProgressSuccess(100.0 * position / data.Length);

        Thread.Sleep(20);
      }

      return true;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SendDataFragmentStruct
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint offset;

      [MarshalAs(UnmanagedType.U2)]
      public ushort length;
    }

    public const uint waveDataMaxLength = 1024 * 1024 + 640 * 1024;
    public const uint settingsDataMaxLength = 64 * 1024;

    public bool SendDataFragment(uint offset, byte[] data)
    {
      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter bw = new BinaryWriter(ms))
      {
        byte[] req = new SendDataFragmentStruct { offset = offset, length = (ushort)data.Length }.GetBytes();

        bw.Write(req);
        bw.Write(data);

        byte[] ack = Exchange(MessageType.MSG_TYPE_DATA_FRAGMENT, ms.ToArray(), 0, 30);
        if (ack == null)
          return false;

        if (req.Length != ack.Length)
          return false;

        for (int i = 0; i != req.Length; ++i)
          if (req[i] != ack[i])
            return false;

        return true;
      }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct CommitUpdateDataStruct
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint length;

      [MarshalAs(UnmanagedType.U4)]
      public uint checksum;
    }

    /// <summary>
    /// True when the unit accepts the image (its answer starts with 0).
    /// </summary>
    public bool CommitUpdate(byte[] data)
    {
      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter bw = new BinaryWriter(ms))
      {
        uint checksum = X21Tools.CRC32(data, 0, data.Length);
        uint length = (uint)data.Length;
        bw.Write(length);
        bw.Write(checksum);
        byte[] answer = Exchange(MessageType.MSG_TYPE_COMMIT_UPDATE, ms.ToArray(), 0, 10);
        return answer != null && answer.Length > 0 && answer[0] == 0;
      }
    }

    public bool Reboot(int timeout)
    {
      Exchange(MessageType.MSG_TYPE_RESTART, null, 0, 20);
      return true;
    }

    public void RebootCommand()
    {
      #if (!USE_PAUSE)
      Exchange(MessageType.MSG_TYPE_RESTART, null, 0, 1);
      #endif
    }

    public void GoToDiagnosticMode()
    {
      Exchange(MessageType.MSG_TYPE_DIAGNOSTIC_MODE, null, 0, 5);
    }

    public void ExitFromDiagnosticMode()
    {
      Exchange(MessageType.MSG_TYPE_RESTART, null, 0, 1);
    }

    public bool GSMStartUpdate(byte[] data, out string resultStr)
    {
      resultStr = null;
      byte[] result = Exchange(MessageType.MSG_TYPE_GSM_START_UPDATE, data, 0, 10);
      if (result == null || result.Length == 0)
        return false;

      resultStr = Encoding.ASCII.GetString(result);
      return result[0] == 0x00;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ShortHeader
    {
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 index;

      [MarshalAs(UnmanagedType.U2)]
      public UInt16 length;
    }

    ushort gsmUpdateUpdateDataFragmentMaxLength = 0x400;

    public bool GSMSendUpdateData(byte[] data, int offset, int length, ushort packetLength, bool useFrameNumber, ref byte frameNumber)
    {
      int arrayOffset = offset;
      int arrayLength = Math.Min(length * 0x400, data.Length - offset);
      int progress = 0;
      while (progress < 100)
      {
        byte[] sendData;
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter bw = new BinaryWriter(ms))
        {
          if (useFrameNumber)
            bw.Write(frameNumber++);

          ShortHeader header = new ShortHeader
          {
            index = (ushort)(offset / 0x400),
            length = (ushort)arrayLength,
          };

          bw.Write(header.GetBytes());

          int position = arrayOffset;
          while (position < header.length + arrayOffset)
          {
            int fragmentLength = Math.Min(gsmUpdateUpdateDataFragmentMaxLength, header.length + arrayOffset - position);
            bw.Write(data, position, fragmentLength);
            position += fragmentLength;
          }

          sendData = ms.ToArray();
        }

        bool acknowledged = false;
        DateTime t = DateTime.Now;
        while ((DateTime.Now - t).TotalMilliseconds < packetLength)
        {
          do
          {
            Write(GetPacketString(sendData, MessageType.MSG_TYPE_GSM_SEND_UPDATE_DATA));
            byte[] answer = GetUnprocessedData();
            if (answer != null && answer.Length != 0)
            {
              if (GetPacket(ref answer))
              {
                Packet packet = new Packet(answer);
                if (packet.type == (byte)MessageType.MSG_TYPE_GSM_UPDATE_ACK)
                {
                  if (packet.payload.Length != 0)
                  {
                    if (packet.payload[0] != 0x00)
                    {
                      SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                      return false;
                    }
                    acknowledged = true;
                  }
                  else
                  {
                    SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                    return false;
                  }
                }
                else
                {
                  SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                  return false;
                }
              }
              else
              {
                SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                return false;
              }
            }

            DateTime waitStart = DateTime.Now;
            while ((DateTime.Now - waitStart).TotalMilliseconds < packetLength)
            {
              answer = GetUnprocessedData();
              if (answer != null)
              {
                if (GetPacket(ref answer))
                {
                  Packet packet = new Packet(answer);
                  if (packet.type == (byte)MessageType.MSG_TYPE_GSM_UPDATE_ACK)
                  {
                    if (packet.payload.Length != 0)
                    {
                      if (packet.payload[0] != 0x00)
                      {
                        SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                        return false;
                      }
                      acknowledged = true;
                    }
                    else
                    {
                      SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                      return false;
                    }
                  }
                  else
                  {
                    SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                    return false;
                  }
                }
                else
                {
                  SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
                  return false;
                }
              }
            }
          } while (false);
        }

        if (!acknowledged)
        {
          SendDataProgressCallback?.Invoke(TransferResult.Error, -1);
          return false;
        }

        progress = (int)(((double)arrayLength + offset) / data.Length * 100);
        if (length * 0x400 == arrayLength)
          break;

        SendDataProgressCallback?.Invoke(TransferResult.Success, progress);
        Thread.Sleep(200);
      }

      SendDataProgressCallback?.Invoke(TransferResult.Success, progress);

      arrayOffset += arrayLength;
      arrayLength = Math.Min(data.Length - arrayOffset, 0x400);
      if (arrayLength > 0)
      {
        return GSMSendUpdateData(data, arrayOffset, 1, packetLength, useFrameNumber, ref frameNumber);
      }

      return true;
    }

    public bool GSMConfirmUpdateData()
    {
      return true;
    }

    #region Exec

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct PacketChecksum
    {
      [MarshalAs(UnmanagedType.U4)]
      public UInt32 value;
    }

    public enum MessageType : int
    {
      MSG_TYPE_NULL = 0x00,

      MSG_TYPE_REQUEST_DEVICE_ID = 0x0A,
      MSG_TYPE_DEVICE_ID = 0x0B,
      MSG_TYPE_REQUEST_VERSION = 0x0E,
      MSG_TYPE_RESTART = 0x0F,

      MSG_TYPE_REQUEST_LOG_PREPARE = 0x00,	// Запрос на сохранение и экспорт лога во внешний носитель (начало сессии)
      MSG_TYPE_LOG_PREPARE = 0x01,	// Ответ на запрос сохранения и экспорта лога во внешний носитель (начало сессии)
      MSG_TYPE_REQUEST_LOG = 0x10,	// Запрос лога, в поле payload - индекс диапазона требуемых данных
      MSG_TYPE_LOG = 0x11,	// Ответ, в поле payload - данные запрошенного диапазона
      MSG_TYPE_REQUEST_LOG_FINISH = 0x02,	// Запрос на завершение экспорта лога (конец сессии)
      MSG_TYPE_LOG_FINISH = 0x03,	// Ответ на запрос завершения экспорта

      MSG_TYPE_REQUEST_STATUS = 0x12,	// Запрос состояния (текущего/последнего измерения), в поле запрос выбираются требуемые данные
      MSG_TYPE_STATUS = 0x13,	// Ответ, в поле payload - запрошенные данные в порядке отображения в запросе

      MSG_TYPE_REQUEST_EXEC = 0x14,
      MSG_TYPE_EXEC = 0x15,
      MSG_TYPE_REQUEST_STATUS_EX = 0x16,
      MSG_TYPE_STATUS_EX = 0x17,

      MSG_TYPE_TEXT = 0x96,

      MSG_TYPE_COMMIT_UPDATE = 0xBE,

      MSG_TYPE_COMMIT_UPDATE_ACK = 0xBF,
      MSG_TYPE_DATA_FRAGMENT = 0xC0,
      MSG_TYPE_DATA_FRAGMENT_ACK = 0xC1,
      MSG_TYPE_BEGIN_UPDATE_ACK = 0xC2,

      MSG_TYPE_BEGIN_FIRMWARE_UPDATE = 0xC3,
      MSG_TYPE_BEGIN_WAVE_UPDATE = 0xC4,
      MSG_TYPE_BEGIN_SETTINGS_UPDATE = 0xC5,
      MSG_TYPE_BEGIN_RESCUE_FIRMWARE_UPDATE = 0xC7,

      MSG_TYPE_REQUEST_SETTINGS = 0xC8,
      MSG_TYPE_SETTINGS = 0xC9,

      MSG_TYPE_DIAGNOSTIC_MODE = 0x64,

      MSG_TYPE_GSM_START_UPDATE = 0x65,
      MSG_TYPE_GSM_GET_UPDATE_STATUS = 0x66,
      MSG_TYPE_GSM_SEND_UPDATE_DATA = 0x67,
      MSG_TYPE_GSM_UPDATE_ACK = 0x68,
    }

    // One exchange at a time: a service panel's reads and the provider's tasks share the exchange.
    [MethodImpl(MethodImplOptions.Synchronized)]
    public byte[] Exchange(MessageType messageType, byte[] request, int requestHeaderLength, double timeout)
    {
      const int maxAttemptCount = 2;

      SendDebugMessage(String.Format("Сообщение {0} начало", messageType));

      for (int i = 0; i != maxAttemptCount; ++i)
      {
        {
          byte[] data;
          if (request == null)
            data = new byte[] { X21Tools.PREFIX_BYTE, (byte)messageType, 0 };
          else
            data = X21Tools.AssemblePacket(messageType, request);

          Write(data);
        }

        {
          byte[] answer;
          DateTime t = DateTime.Now;
          do
          {
            answer = GetUnprocessedData();
          }
          while (answer == null && (DateTime.Now - t).TotalSeconds < timeout);

          if (answer != null && answer.Length != 0)
          {
            if (GetPacket(ref answer))
            {
              Packet packet = new Packet(answer);
              if (packet.type == (byte)messageType)
              {
                SendDebugMessage(String.Format("Сообщение {0} конец", messageType));
                return packet.payload;
              }
              else
                SendDebugMessage(String.Format("Сообщение {0} ошибка типа {1}", messageType, packet.type));
            }
            else
              SendDebugMessage(String.Format("Сообщение {0} ошибка", messageType));
          }
          else
            SendDebugMessage(String.Format("Сообщение {0} превышение времени ожидания {1}с", messageType, timeout));
        }
      }

      SendDebugMessage(String.Format("Сообщение {0} отказ", messageType));
      return null;
    }

    void SendDebugMessage(string message)
    {
      if (LogListenerUart != null)
        LogListenerUart.HookHIDReport(TransferDirection.UsbToPc, Encoding.UTF8.GetBytes(message), TransferResult.Success);
    }

    #endregion
  }
}
