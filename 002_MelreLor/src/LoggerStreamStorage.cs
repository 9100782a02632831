using System.Collections.Generic;
using System.IO;

namespace MelreLor
{
    /// <summary>
    /// Exposes stored traffic as a Stream of bits for one chosen LIN line, optionally inverted, so
    /// it can be replayed through any Stream reader.
    /// </summary>
    public class LoggerStreamStorage : System.IO.Stream
    {
        /// <summary>
        /// LIN1 is 0 and LIN2 is 1.
        /// </summary>
        public enum STREAM_LINE
        {
            LIN1,
            LIN2
        };

        private STREAM_LINE streamLine;
        private byte streamLineMask;
        private bool streamLineInversion;
        private bool streamLineState;
        /// <summary>
        /// Stepped timestamps are long here, the same width as the values LoggerStorage.CountSteps
        /// hands out.
        /// </summary>
        private long streamReadSteppedTimestamp;

        private bool streamLastLineState;
        private long streamLastItemSteppedTimestamp;
        /// <summary>
        /// With no access modifier this field is private.
        /// </summary>
        LoggerStorage storage;
        //------------------------------------------------------------------
        public LoggerStreamStorage(List<byte[]> storageData, STREAM_LINE lineToStreaming, bool invertSignal)
        {
            
        }
        //------------------------------------------------------------------
        public STREAM_LINE StreamLine
        {
            get
            {
                
                return STREAM_LINE.LIN1;
            }
            set
            {
                
            }
        }

        //------------------------------------------------------------------
        public override void SetLength(long value)
        {
        }

        //------------------------------------------------------------------
        public override long Length
        {
            get
            {
                
                return 0;
            }
        }

        //------------------------------------------------------------------
        public override long Position
        {
            get
            {
                
                return 0;
            }
            set
            {
            }
        }

        //------------------------------------------------------------------
        public override bool CanSeek
        {
            // Returning true tells Stream callers that Length, Position and Seek are usable.
            get
            {
                return true;
            }
        }

        //------------------------------------------------------------------
        public override long Seek(long offset, SeekOrigin origin)
        {
            
            return 0;
        }

        //------------------------------------------------------------------
        public override bool CanWrite
        {
            // Stream callers check CanWrite and CanRead before calling Write and Read, so these
            // flags decide whether those calls are attempted at all.
            get
            {
                return true;
            }
        }

        //------------------------------------------------------------------
        public override void Write(byte[] buffer, int offset, int count)
        {
            
        }

        //------------------------------------------------------------------
        public override void Flush()
        {
        }

        //------------------------------------------------------------------
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        //------------------------------------------------------------------
        public override int Read(byte[] buffer, int offset, int count)
        {
            
            return 0;
        }

        //------------------------------------------------------------------
        private void FillBitData(byte[] buffer, int bitOffset, bool bitValue, long bitCount)
        {
            
        }

        //------------------------------------------------------------------
        public override int ReadByte()
        {
            
            return 0;
        }
    }
}
