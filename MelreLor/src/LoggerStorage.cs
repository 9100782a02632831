using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

namespace MelreLor
{
    /// <summary>
    /// Holds recorded LIN, CAN and logic-analyser traffic as a list of raw byte blocks, with two
    /// separate int cursors over it.
    /// </summary>
    /// <remarks>
    /// A block is one device pipe read: a status byte (bit 0 LIN1 TX ready, bit 1 LIN2 TX ready,
    /// bit 2 CAN TX ready, bit 3 LIN overflow, bit 4 CAN overflow), then items back to back, each a
    /// type byte (a DATA_ITEM_TYPE value), a UInt32 LE timer stamp (one step is one microsecond), a
    /// payload length byte and the payload. Type 0 or the block end ends the items. Payloads: LIN,
    /// the line index (0 LIN1, 1 LIN2) then the frame bytes; CAN, the UInt32 LE ID then the data
    /// bytes; logic analyser, one byte of line levels (bit 0 LIN1, bit 1 LIN2); empty, none.
    /// An exported file holds one block per line as hex text.
    /// </remarks>
    public class LoggerStorage
    {
        private List<byte[]> storage;
        private int storageIndex;
        private int pipeDataIndex;

        private long baseSteppedTimestamp;
        /// <summary>
        /// This value is a 32-bit uint (up to 4,294,967,295), while the base and full values are
        /// 64-bit. Any arithmetic mixing them is widened to long.
        /// </summary>
        private uint lastSteppedTimestamp;
        private long lastFullSteppedTimestamp;
        private bool timerOverflowProcessed;
        private int timeShiftCounter;

        /// <summary>
        /// The CAN frames of the log (timestamps in seconds) in the .xmldata layout; null when its
        /// blocks can't be read. Read through a cursor of its own, so this log's cursor stays.
        /// </summary>
        public byte[] XmlData
        {
            get
            {
                try
                {
                    var log = new LoggerStorage(storage);
                    var items = new List<byte[]>();
                    bool linOverflow = false, canOverflow = false;
                    double timestampMcs = 0;
                    long timestampSteps = 0;
                    byte[] itemData = null;
                    DATA_ITEM_TYPE type;
                    while ((type = log.PopDataItem(ref linOverflow, ref canOverflow, ref timestampMcs, ref timestampSteps, ref itemData)) != DATA_ITEM_TYPE.NO_DATA_ITEM)
                    {
                        if (type == DATA_ITEM_TYPE.CAN)
                        {
                            var item = new SerializedLog.Item { timestamp = timestampMcs / 1000000, id = Utils.GetUInt32LE(itemData, 0), length = (uint)itemData.Length - 4, data = new byte[8] };
                            Array.Copy(itemData, 4, item.data, 0, item.length);
                            items.Add(Utils.StructToData(item));
                        }
                    }
                    items.Insert(0, BitConverter.GetBytes((uint)items.Count));
                    return Utils.ConcatArrays(items.ToArray());
                }
                catch
                {
                    return null;
                }
            }
        }

        //--------------------------------------------------------------------------------
        public LoggerStorage(List<byte[]> storageData)
        {
            ResetStack(storageData);
        }

        //--------------------------------------------------------------------------------
        public LoggerStorage()
        {
            ResetStack(new List<byte[]>());
        }

        //--------------------------------------------------------------------------------
        public List<byte[]> StorageData
        {
            get
            {
                return storage;
            }
        }

        //--------------------------------------------------------------------------------
        public void ResetStack(List<byte[]> storageData)
        {
            storage = storageData;
            storageIndex = 0;
            pipeDataIndex = 0;
            baseSteppedTimestamp = -1;
            lastSteppedTimestamp = 0;
            lastFullSteppedTimestamp = 0;
            timeShiftCounter = 0;
        }

        //--------------------------------------------------------------------------------
        public void AddData(byte[] pipeData, ref bool lin1TxReady, ref bool lin2TxReady, ref bool canTxReady)
        {
            storage.Add(pipeData);
            lin1TxReady = (pipeData[0] & 0x01) != 0;
            lin2TxReady = (pipeData[0] & 0x02) != 0;
            canTxReady = (pipeData[0] & 0x04) != 0;
        }

        //------------------------------------------------------------------
        /// <summary>
        /// Steps from the first item to the last popped item, and to the last item stored.
        /// </summary>
        public void CountSteps(out long currentSteppedTimestamp, out long finalSteppedTimestamp)
        {
            currentSteppedTimestamp = lastFullSteppedTimestamp;
            finalSteppedTimestamp = lastFullSteppedTimestamp;

            var cursor = (storageIndex, pipeDataIndex, baseSteppedTimestamp, lastSteppedTimestamp, lastFullSteppedTimestamp, timeShiftCounter);
            bool linOverflow = false, canOverflow = false;
            double timestampMcs = 0;
            byte[] itemData = null;
            while (PopDataItem(ref linOverflow, ref canOverflow, ref timestampMcs, ref finalSteppedTimestamp, ref itemData) != DATA_ITEM_TYPE.NO_DATA_ITEM)
            {
            }
            (storageIndex, pipeDataIndex, baseSteppedTimestamp, lastSteppedTimestamp, lastFullSteppedTimestamp, timeShiftCounter) = cursor;
        }

        //------------------------------------------------------------------
        /// <summary>
        /// Takes the next item. The 32-bit timer stamp is widened by counting its wraps (a stamp
        /// below the previous one), and counted from the first item's stamp.
        /// </summary>
        public DATA_ITEM_TYPE PopDataItem(ref bool linOverflow, ref bool canOverflow, ref double timestampMcs,
            ref long timestampSteps, ref byte[] itemData)
        {
            for (; storageIndex < storage.Count; storageIndex++, pipeDataIndex = 0)
            {
                var block = storage[storageIndex];
                pipeDataIndex = Math.Max(pipeDataIndex, 1);
                if ((pipeDataIndex + 6 > block.Length) || (block[pipeDataIndex] == (byte)DATA_ITEM_TYPE.NO_DATA_ITEM))
                {
                    continue;
                }

                var type = (DATA_ITEM_TYPE)block[pipeDataIndex];
                uint stepped = Utils.GetUInt32LE(block, (uint)pipeDataIndex + 1);
                itemData = new byte[block[pipeDataIndex + 5]];
                Array.Copy(block, pipeDataIndex + 6, itemData, 0, itemData.Length);
                pipeDataIndex += 6 + itemData.Length;

                if (stepped < lastSteppedTimestamp)
                {
                    timeShiftCounter++;
                }
                lastSteppedTimestamp = stepped;
                long full = ((long)timeShiftCounter << 32) + stepped;
                if (baseSteppedTimestamp < 0)
                {
                    baseSteppedTimestamp = full;
                }
                lastFullSteppedTimestamp = full - baseSteppedTimestamp;

                linOverflow = (block[0] & 0x08) != 0;
                canOverflow = (block[0] & 0x10) != 0;
                timestampSteps = lastFullSteppedTimestamp;
                timestampMcs = lastFullSteppedTimestamp;
                return type;
            }
            return DATA_ITEM_TYPE.NO_DATA_ITEM;
        }

        //--------------------------------------------------------------------------------
        public void ExportToFile(string filePath)
        {
            File.WriteAllLines(filePath, storage.Select(ByteArrayToString));
        }

        //--------------------------------------------------------------------------------
        public void ImportFromFile(string filePath)
        {
            ResetStack(File.ReadAllLines(filePath).Where(x => x.Trim().Length > 0).Select(x => StringToByteArray(x.Trim())).ToList());
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Opens an exported file for the CAN analyzer (its frames are in XmlData). Returns null
        /// when the file or its blocks can't be read.
        /// </summary>
        public static LoggerStorage FromFile(string filePath)
        {
            try
            {
                var log = new LoggerStorage();
                log.ImportFromFile(filePath);
                return log.XmlData != null ? log : null;
            }
            catch
            {
                return null;
            }
        }

        //-------------------------------------------------------------------------
        public static byte[] StringToByteArray(string hex)
        {
            return Utils.StringToByteArray(hex);
        }

        //-------------------------------------------
        public enum DATA_ITEM_TYPE
        {
            /// <summary>
            /// NO_DATA_ITEM is pinned to 0 so that a default DATA_ITEM_TYPE equals it. The rest
            /// follow as 1 to 4, and inserting a member renumbers every member after it.
            /// </summary>
            NO_DATA_ITEM = 0,
            EMPTY_DATA_ITEM,
            LIN,
            CAN,
            LOGIC_ANALYZER
        }


        //--------------------------------------------------------------------------
        public static string ByteArrayToString(byte[] data)
        {
            return Utils.ByteArrayToString(data, false);

        }
    }
}
