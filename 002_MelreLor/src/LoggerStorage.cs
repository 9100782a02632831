using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace MelreLor
{
    /// <summary>
    /// Holds recorded LIN, CAN and logic-analyser traffic as a list of raw byte blocks, with two
    /// separate int cursors over it.
    /// </summary>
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

        //--------------------------------------------------------------------------------
        public LoggerStorage(List<byte[]> storageData)
        {
            
        }

        //--------------------------------------------------------------------------------
        public LoggerStorage()
        {
            
        }

        //--------------------------------------------------------------------------------
        public List<byte[]> StorageData
        {
            get
            {
                
                return null;
            }
        }

        //--------------------------------------------------------------------------------
        public void ResetStack(List<byte[]> storageData)
        {
            
        }

        //--------------------------------------------------------------------------------
        public void AddData(byte[] pipeData, ref bool lin1TxReady, ref bool lin2TxReady, ref bool canTxReady)
        {
            
        }

        //------------------------------------------------------------------
        public void CountSteps(out long currentSteppedTimestamp, out long finalSteppedTimestamp)
        {
            
        // Out parameters must be assigned on every path before the method returns.
        currentSteppedTimestamp = 0;finalSteppedTimestamp = 0;}

        //------------------------------------------------------------------
        public DATA_ITEM_TYPE PopDataItem(ref bool linOverflow, ref bool canOverflow, ref double timestampMcs,
            ref long timestampSteps, ref byte[] itemData)
        {
            
            return DATA_ITEM_TYPE.NO_DATA_ITEM;
        }

        //--------------------------------------------------------------------------------
        public void ExportToFile(string filePath)
        {
            
        }

        //--------------------------------------------------------------------------------
        public void ImportFromFile(string filePath)
        {
            
        }

        //-------------------------------------------------------------------------
        public static byte[] StringToByteArray(string hex)
        {
            
            return null;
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
            
            return null;

        }
    }
}
