using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelreLor.Tests
{
    public class LoggerStorageTests
    {
        // Item: type, UInt32 LE timer stamp, payload length, payload.
        static byte[] Item(LoggerStorage.DATA_ITEM_TYPE type, uint stamp, params byte[] payload)
        {
            // Six header bytes: the type, a four-byte little-endian stamp, and a one-byte payload
            // length, so a payload must not exceed 255 bytes.
            var item = new byte[6 + payload.Length];
            item[0] = (byte)type;
            BitConverter.GetBytes(stamp).CopyTo(item, 1);
            item[5] = (byte)payload.Length;
            payload.CopyTo(item, 6);
            return item;
        }

        /// <summary>
        /// A block is a status byte followed by its items.
        /// </summary>
        static byte[] Block(byte status, params byte[][] items) => Utils.ConcatArrays(new[] { new[] { status } }.Concat(items).ToArray());

        /// <summary>
        /// The ref state carries over between calls. Each tuple records the state after that item,
        /// and NO_DATA_ITEM ends the loop.
        /// </summary>
        static List<(LoggerStorage.DATA_ITEM_TYPE, long, double, bool, bool, string)> PopAll(LoggerStorage storage)
        {
            var items = new List<(LoggerStorage.DATA_ITEM_TYPE, long, double, bool, bool, string)>();
            bool linOverflow = false, canOverflow = false;
            double mcs = 0;
            long steps = 0;
            byte[] data = null;
            LoggerStorage.DATA_ITEM_TYPE type;
            while ((type = storage.PopDataItem(ref linOverflow, ref canOverflow, ref mcs, ref steps, ref data)) != LoggerStorage.DATA_ITEM_TYPE.NO_DATA_ITEM)
            {
                items.Add((type, steps, mcs, linOverflow, canOverflow, Utils.ByteArrayToString(data)));
            }
            return items;
        }

        [Fact]
        public void AddedBlocksRoundTripThroughAnExportWithWrappedTimestamps()
        {
            var storage = new LoggerStorage();
            bool lin1 = false, lin2 = false, can = true;
            storage.AddData(Block(0x0B, Item(LoggerStorage.DATA_ITEM_TYPE.CAN, 0xFFFFFF00, 0x23, 1, 0, 0, 0xAA),
                                        Item(LoggerStorage.DATA_ITEM_TYPE.LIN, 0xFFFFFFF0, 1, 0x3C, 0x55)), ref lin1, ref lin2, ref can);
            // The status byte of each block sets the three overflow flags as asserted, and every
            // item then carries its own block's flags.
            Assert.Equal((true, true, false), (lin1, lin2, can));
            // The 32-bit timer wraps between the blocks; the zero tail ends the second block.
            storage.AddData(Block(0x14, Item(LoggerStorage.DATA_ITEM_TYPE.EMPTY_DATA_ITEM, 0x10),
                                        Item(LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 0x20, 2), new byte[4]), ref lin1, ref lin2, ref can);
            Assert.Equal((false, false, true), (lin1, lin2, can));

            // A GUID in the name keeps concurrent runs apart.
            string file = Path.Combine(Path.GetTempPath(), "melrelor-logger-" + Guid.NewGuid().ToString("N") + ".txt");
            storage.ExportToFile(file);
            var imported = new LoggerStorage();
            imported.ImportFromFile(file);
            File.Delete(file);

            imported.CountSteps(out long current, out long final);
            // Steps count from the first stamp. Across the wrap, 0x1_00000020 − 0xFFFFFF00 gives
            // 0x120, and microseconds equal steps here (0xF0 gives 240.0).
            Assert.Equal((0L, 0x120L), (current, final));
            Assert.Equal(new[]
            {
                (LoggerStorage.DATA_ITEM_TYPE.CAN, 0L, 0.0, true, false, "23 01 00 00 AA"),
                (LoggerStorage.DATA_ITEM_TYPE.LIN, 0xF0L, 240.0, true, false, "01 3C 55"),
                (LoggerStorage.DATA_ITEM_TYPE.EMPTY_DATA_ITEM, 0x110L, 272.0, false, true, ""),
                (LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 0x120L, 288.0, false, true, "02"),
            }, PopAll(imported));
            // The raw storage of the original and of the import must decode to the same items.
            Assert.Equal(PopAll(new LoggerStorage(storage.StorageData)), PopAll(new LoggerStorage(imported.StorageData)));
        }

        [Fact]
        public void StreamGivesOneBitPerStepOfTheChosenLine()
        {
            // LIN1 goes low at step 3 and high at step 12; LIN2 goes low at step 8.
            var data = new List<byte[]>
            {
                Block(0, Item(LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 100, 3),
                         Item(LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 103, 2),
                         Item(LoggerStorage.DATA_ITEM_TYPE.CAN, 105, 1, 0, 0, 0),
                         Item(LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 108, 0),
                         Item(LoggerStorage.DATA_ITEM_TYPE.LOGIC_ANALYZER, 112, 1)),
            };
            // The CAN item is ignored. Stamps 100..112 span 13 steps, which pack into 2 bytes.
            var stream = new LoggerStreamStorage(data, LoggerStreamStorage.STREAM_LINE.LIN1, false);
            Assert.Equal(2, stream.Length);
            var buffer = new byte[4];
            // Only 2 bytes exist, so 2 of the requested 3 are read, starting at offset 1.
            Assert.Equal(2, stream.Read(buffer, 1, 3));
            // Bits are LSB first, one step per bit. Steps 0–2 high give 0x07; steps 12–15 high
            // give 0xF0, because the last level holds to the end of the byte.
            Assert.Equal(new byte[] { 0, 0x07, 0xF0, 0 }, buffer);
            Assert.Equal(-1, stream.ReadByte());

            stream.Position = 1;
            Assert.Equal(0xF0, stream.ReadByte());
            // Changing the line restarts at byte 0: position 2 gave way to LIN2's first byte.
            stream.StreamLine = LoggerStreamStorage.STREAM_LINE.LIN2;
            Assert.Equal(0xFF, stream.ReadByte());
            Assert.Equal(0x00, stream.ReadByte());

            var inverted = new LoggerStreamStorage(data, LoggerStreamStorage.STREAM_LINE.LIN1, true);
            // Inverting gives ~0x07, which is 0xF8.
            Assert.Equal(0xF8, inverted.ReadByte());
            Assert.False(inverted.CanWrite);
            Assert.Throws<NotSupportedException>(() => inverted.Write(buffer, 0, 1));
        }
    }
}
