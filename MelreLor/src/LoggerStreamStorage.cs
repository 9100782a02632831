/*
 * Plays the logic-analyser samples of a LoggerStorage back as a stream of line-level bits, keeping
 * its own cursor over the same blocks. Seek rewinds the inner cursor and replays samples up to the
 * target, leaving the level in force and the next pending change. Read then fills runs of that
 * level until it reaches the change, takes it, and pops the following sample. Setting StreamLine
 * seeks to 0, which is how the constructor sets up the first state.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MelreLor
{
    /// <summary>
    /// Exposes stored traffic as a Stream of bits for one chosen LIN line, optionally inverted, so
    /// it can be replayed through any Stream reader.
    /// </summary>
    /// <remarks>
    /// Each timer step of the storage is one bit, least significant bit first within a byte. The
    /// line holds the level of the last logic-analyser sample (idle high before the first one).
    /// </remarks>
    public class LoggerStreamStorage : System.IO.Stream
    {
        public enum STREAM_LINE
        {
            LIN1,
            LIN2
        };

        private STREAM_LINE streamLine;
        /// <summary>
        /// Bit of the sample byte for the chosen line: LIN1 gives 0x01, LIN2 0x02.
        /// </summary>
        private byte streamLineMask;
        private bool streamLineInversion;
        /// <summary>
        /// Level of the pending sample, with inversion already applied.
        /// </summary>
        private bool streamLineState;
        /// <summary>
        /// Read position in timer steps, one step per bit.
        /// </summary>
        private long streamReadSteppedTimestamp;

        /// <summary>
        /// Level in force at the read position.
        /// </summary>
        private bool streamLastLineState;
        /// <summary>
        /// Step of the pending sample; long.MaxValue once there are none.
        /// </summary>
        private long streamLastItemSteppedTimestamp;
        LoggerStorage storage;
        /// <summary>
        /// Last step counted at the latest Seek; Read stops at the byte holding it, even if Length
        /// would now count more.
        /// </summary>
        private long streamFinalSteppedTimestamp;
        //------------------------------------------------------------------
        public LoggerStreamStorage(List<byte[]> storageData, STREAM_LINE lineToStreaming, bool invertSignal)
        {
            storage = new LoggerStorage(storageData);
            streamLineInversion = invertSignal;
            // The setter seeks, and the seek uses the inversion flag, so streamLineInversion must
            // be set before this line.
            StreamLine = lineToStreaming;
        }
        //------------------------------------------------------------------
        public STREAM_LINE StreamLine
        {
            get
            {
                return streamLine;
            }
            set
            {
                streamLine = value;
                streamLineMask = (byte)(1 << (int)value);
                Position = 0;
            }
        }

        //------------------------------------------------------------------
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        //------------------------------------------------------------------
        public override long Length
        {
            get
            {
                storage.CountSteps(out long current, out long final);
                // Steps round up to whole bytes: a last step of 20 gives 3 bytes.
                return (final + 7) / 8;
            }
        }

        //------------------------------------------------------------------
        public override long Position
        {
            get
            {
                // Partial bytes are dropped: step 13 is position 1.
                return streamReadSteppedTimestamp / 8;
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        //------------------------------------------------------------------
        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        //------------------------------------------------------------------
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Positions are in bytes: origin Current at position 2 with offset 3 gives 5, which is
            // step 40.
            long target = offset + (origin == SeekOrigin.Current ? Position : origin == SeekOrigin.End ? Length : 0);
            // The cursor goes back to the first block, so each seek replays from the start.
            storage.ResetStack(storage.StorageData);
            storage.CountSteps(out long current, out streamFinalSteppedTimestamp);
            // Before the first sample the level reads true, or false when the signal is inverted.
            streamLastLineState = !streamLineInversion;
            NextLineItem();
            // Every sample at or before the target step is applied: samples at steps 0 and 30 with
            // a target of byte 4 (step 32) leave the level of step 30 in force and the next sample
            // pending.
            while (streamLastItemSteppedTimestamp <= target * 8)
            {
                streamLastLineState = streamLineState;
                NextLineItem();
            }
            streamReadSteppedTimestamp = target * 8;
            return target;
        }

        /// <summary>
        /// Pops up to the next logic-analyser sample: its step and line level become the pending
        /// change, or there is none (long.MaxValue) at the end of the storage.
        /// </summary>
        private void NextLineItem()
        {
            bool linOverflow = false, canOverflow = false;
            double timestampMcs = 0;
            byte[] itemData = null;
            LoggerStorage.DATA_ITEM_TYPE type;
            while ((type = storage.PopDataItem(ref linOverflow, ref canOverflow, ref timestampMcs, ref streamLastItemSteppedTimestamp, ref itemData)) != LoggerStorage.DATA_ITEM_TYPE.NO_DATA_ITEM)
            {
                if (type == LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER)
                {
                    // XOR with the inversion flag flips the level only when inverting.
                    streamLineState = ((itemData[0] & streamLineMask) != 0) ^ streamLineInversion;
                    return;
                }
            }
            // With no more samples the level stays as it is to the end.
            streamLastItemSteppedTimestamp = long.MaxValue;
        }

        //------------------------------------------------------------------
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        //------------------------------------------------------------------
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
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
            // The end is capped at the final step rounded up to a byte: a final step of 20 caps at
            // bit 24, so from bit 16 a request for 4 bytes reads 1.
            long end = Math.Min(streamReadSteppedTimestamp + count * 8L, (streamFinalSteppedTimestamp + 7) / 8 * 8);
            // Zero when the position already lies past the end.
            int read = (int)Math.Max(0, (end - streamReadSteppedTimestamp) / 8);
            int bitOffset = offset * 8;
            while (streamReadSteppedTimestamp < end)
            {
                // Each run goes up to the next change or the end, whichever comes first.
                long bitCount = Math.Min(end, streamLastItemSteppedTimestamp) - streamReadSteppedTimestamp;
                FillBitData(buffer, bitOffset, streamLastLineState, bitCount);
                bitOffset += (int)bitCount;
                streamReadSteppedTimestamp += bitCount;
                // At the change the pending level comes into force and the next sample becomes
                // pending.
                if (streamReadSteppedTimestamp == streamLastItemSteppedTimestamp)
                {
                    streamLastLineState = streamLineState;
                    NextLineItem();
                }
            }
            return read;
        }

        //------------------------------------------------------------------
        private void FillBitData(byte[] buffer, int bitOffset, bool bitValue, long bitCount)
        {
            for (long i = bitOffset; i < bitOffset + bitCount; i++)
            {
                if (bitValue)
                {
                    // Sets bit i%8 of byte i/8; bits outside the run are left untouched.
                    buffer[i / 8] |= (byte)(1 << (int)(i % 8));
                }
                else
                {
                    buffer[i / 8] &= (byte)~(1 << (int)(i % 8));
                }
            }
        }

        //------------------------------------------------------------------
        public override int ReadByte()
        {
            var buffer = new byte[1];
            // Returns -1 when no whole byte is left, as Stream.ReadByte expects at the end.
            return Read(buffer, 0, 1) == 1 ? buffer[0] : -1;
        }
    }
}
