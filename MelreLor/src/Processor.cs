/*
 * Turns a device reading into display text; the reading is either a byte array or an already
 * unpacked number. A Processor is set up once through a constructor, and then ToString(data, tag)
 * is called for each new value. A battery-pack tag supplies protocol info, which decides whether
 * float and Int32 values are divided by one million. Subclasses that pass a byte-array converter
 * skip the numeric steps and render the bytes as hex or ASCII text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelreLor
{
    /// <summary>
    /// Renders a byte slice to text; when a Processor has one, it replaces every other step of
    /// ToString.
    /// </summary>
    public delegate string ByteArrayConverter(byte[] data);

    /// <summary>
    /// ToString treats the result as "version is at or above minVersion"; a false result makes it
    /// divide float and Int32 data by one million.
    /// </summary>
    public delegate bool VersionChecker(string version, string minVersion);

    public partial class Processor
    {
        protected Type type;
        protected int offset;
        protected int bitOffset;
        /// <summary>
        /// A bitLength of -1 means no bit extraction; any value of 0 or more sends float and Int32
        /// values through SplitAndReassemble with bitOffset.
        /// </summary>
        protected int bitLength;
        /// <summary>
        /// valK multiplies and valP is then added, each only to float values; NaN in either field
        /// marks that step as unused.
        /// </summary>
        protected float valK;
        protected float valP;
        /// <summary>
        /// When set, the final value is shown through ProcessDictionary instead of as two-decimal
        /// text, and it must be a float by then.
        /// </summary>
        protected Dictionary<float, string> dictionary;
        protected ByteArrayConverter byteArrayConverter;
        protected VersionChecker versionChecker;

        public Processor(ByteArrayConverter byteArrayConverter, int offset = 0, VersionChecker versionChecker = null)
        {
            this.byteArrayConverter = byteArrayConverter;
            this.offset = offset;
            this.versionChecker = versionChecker;
        }
        /// <summary>
        /// Unlike the constructor with optional parameters, this one and the next leave bitOffset,
        /// bitLength, valK and valP at their field default of zero.
        /// </summary>
        public Processor(Type type, VersionChecker versionChecker)
        {
            this.type = type;
            this.versionChecker = versionChecker;
        }
        public Processor(Type type, int offset, VersionChecker versionChecker)
        {
            this.type = type;
            this.offset = offset;
            this.versionChecker = versionChecker;
        }
        /// <summary>
        /// These defaults mean "not used": bitLength -1 skips bit extraction and NaN skips scaling
        /// and offset. For example, type float, bitOffset 3, bitLength 1 and a yes/no dictionary
        /// read a single flag bit.
        /// </summary>
        public Processor(Type type, int offset = 0, int bitOffset = 0, int bitLength = -1,
            float valK = float.NaN, float valP = float.NaN, Dictionary<float, string> dictionary = null, VersionChecker versionChecker = null)
        {
            this.type = type;
            this.offset = offset;
            this.bitOffset = bitOffset;
            this.bitLength = bitLength;
            this.valK = valK;
            this.valP = valP;
            this.dictionary = dictionary;
            this.versionChecker = versionChecker;
        }
        /// <summary>
        /// A byte-array converter takes precedence and gets data, a byte[], from offset on. Otherwise the
        /// steps run in order: unpack, version scaling, bit extraction, scale valK, offset valP,
        /// NaN to 0, then dictionary or two-decimal text.
        /// </summary>
        public string ToString(Object data, Object tag)
        {
            // Skip(offset) drops the leading bytes; for example, offset 2 on a 6-byte array gives
            // the converter the last 4. Data that is not a byte[] throws InvalidCastException
            // here.
            if (byteArrayConverter != null) { return byteArrayConverter(((byte[])data).Skip(offset).ToArray()); }

            // A byte[] is unpacked by ToType at offset as the configured type; any other data is
            // used as it is.
            Object d = (data is byte[]) ? ((byte[])data).ToType(type, offset) : data;

            if (versionChecker != null)
            {
                bool fwRevGtOrEq;
                bool protocolGtOrEq;

                string version;
                // For a battery pack, the firmware revision is compared with 2.9.0 and the
                // protocol number with 3. Any other tag counts as version 3.0.3 and is checked
                // against the same 3.0.3 minimum, with the protocol treated as new enough.
                if (tag is BatteryViewer.PackTags)
                {
                    Battery
                        .CTS294Informer.InformerData.ProtocolInfo.FW_Revision fwRev = ((BatteryViewer.PackTags)tag).sip.protocolInfo.fw_Revision;
                    int protocol = ((BatteryViewer.PackTags)tag).sip.protocolInfo.protocol;
                    version = fwRev.ToString();

                    fwRevGtOrEq = versionChecker(((BatteryViewer.PackTags)tag).sip.protocolInfo.fw_Revision.ToString(), "2.9.0");
                    protocolGtOrEq = (protocol >= 3);
                }
                else
                {
                    version = "3.0.3";

                    fwRevGtOrEq = versionChecker(version, "3.0.3");
                    protocolGtOrEq = true;
                }

                // These tests look at the original data, so a byte[] unpacked to a float is not
                // rescaled; only values passed in as float or Int32 are. For example, Int32 data
                // 2500000 below the revision becomes 2 by integer division.
                if ((data is float) && !fwRevGtOrEq) { d = ((float)d / 1000000.0f); }
                if ((data is Int32) && !fwRevGtOrEq) { d = ((Int32)d / 1000000); }

                if ((tag is Int32) && !protocolGtOrEq) { tag = ((Int32)tag / 1000000); }
                if ((tag is Single) && !protocolGtOrEq) { tag = ((Single)tag / 1000000.0f); }
            }

            // Only float and Int32 values go through bit extraction, and only when bitLength is 0
            // or more.
            d = (d is float) && (bitLength >= 0) ? ((float)d).SplitAndReassemble(bitOffset, bitLength) :
                (d is Int32) && (bitLength >= 0) ? ((Int32)d).SplitAndReassemble(bitOffset, bitLength) : d;
            // Scaling and offset apply only if d is a float at this point. For example, 1234 with
            // valK 0.01 and valP -10 gives 2.34.
            d = (d is float) && !float.IsNaN(valK) ? ((float)d * valK) : d;
            d = (d is float) && !float.IsNaN(valP) ? ((float)d + valP) : d;
            // A NaN becomes 0, so the text shows a number and not NaN.
            d = ((d is float) && float.IsNaN((float)d)) ? 0f : d;

            // With a dictionary, d must be a float or the cast throws. The yes/no map turns 1 into
            // "Yes (1)". Without a dictionary, f2 gives two decimals, so 12.3 shows as 12.30,
            // using the current culture's separator.
            return (dictionary != null) ? ProcessDictionary(dictionary, (float)d) : String.Format("{0:f2}", d);
        }

        private string Process_ByteArray(byte[] data, Object tag)
        {
            return BitConverter.ToString(data);
        }

        private string ProcessDictionary(Dictionary<float, string> dictionary, float val)
        {
            string text;
            // A value missing from the map shows n/a followed by the number; for example, 7 gives
            // "n/a (7)".
            return (dictionary == null) ? "n/a" : String.Format("{0} ({1:0})", (dictionary.TryGetValue(val, out text)) ? text : "n/a", val);
        }
    }

    /// <summary>
    /// An X21 unit's data of one type shown as its bytes, e.g. {0x01, 0xAB} gives "01 AB".
    /// </summary>
    public class RawDataProcessor : Processor
    {
        /// <summary>
        /// Passes only the converter, so ToString formats the whole byte array from offset 0
        /// through Utils.ByteArrayToString.
        /// </summary>
        public RawDataProcessor(bool useSpaces) : base(data => Utils.ByteArrayToString(data, useSpaces))
        {
        }
    }

    /// <summary>
    /// The unit's log (0xFF_0000): its text, or else its bytes.
    /// </summary>
    public class MyLogDataProcessor : Processor
    {
        /// <summary>
        /// In text mode the bytes are decoded as ASCII, so any byte above 0x7F comes out as '?'.
        /// </summary>
        public MyLogDataProcessor(bool asText, bool useSpaces) : base(data => asText ? Encoding.ASCII.GetString(data) : Utils.ByteArrayToString(data, useSpaces))
        {
        }
    }

    // The data of each model's service panels, shown as their bytes.
    public class X21BTWarriorDataProcessor : RawDataProcessor { public X21BTWarriorDataProcessor() : base(true) { } }
    public class NORSAVIAOneWarriorControlDataProcessor : RawDataProcessor { public NORSAVIAOneWarriorControlDataProcessor() : base(true) { } }
    public class PPD42NSDataProcessor : RawDataProcessor { public PPD42NSDataProcessor() : base(true) { } }
    public class NORSAVIAOneWarriorStateDataProcessor : RawDataProcessor { public NORSAVIAOneWarriorStateDataProcessor() : base(true) { } }
    public class EngineDataProcessor : RawDataProcessor { public EngineDataProcessor() : base(true) { } }
    public class NORSAVIAOneSecurityAndDiagDataProcessor : RawDataProcessor { public NORSAVIAOneSecurityAndDiagDataProcessor() : base(true) { } }
    public class COTADataProcessor : RawDataProcessor { public COTADataProcessor() : base(true) { } }
    public class X21TMDataProcessor : RawDataProcessor { public X21TMDataProcessor() : base(true) { } }
    public class X21TM_ControlDataProcessor : RawDataProcessor { public X21TM_ControlDataProcessor() : base(true) { } }
    public class X21TM_StateDataProcessor : RawDataProcessor { public X21TM_StateDataProcessor() : base(true) { } }
    public class X21TM_SecurityAndDiagDataProcessor : RawDataProcessor { public X21TM_SecurityAndDiagDataProcessor() : base(true) { } }
    public class X21NGDataProcessor : RawDataProcessor { public X21NGDataProcessor() : base(true) { } }
    public class X21NG_ControlDataProcessor : RawDataProcessor { public X21NG_ControlDataProcessor() : base(true) { } }
    public class X21NG_StateDataProcessor : RawDataProcessor { public X21NG_StateDataProcessor() : base(true) { } }
    public class X21NG_SecurityAndDiagDataProcessor : RawDataProcessor { public X21NG_SecurityAndDiagDataProcessor() : base(true) { } }
}
