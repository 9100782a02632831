/*
 * Holds one firmware version record: an ID, major and minor numbers, a build date and a build
 * index. It can pack the record into a 17-byte block, compare it with another record of the same
 * ID, and format it as text. Date fields are compared as raw bytes, year first, so no calendar
 * checks are made. The second constructor takes the record's fields from an application image and
 * keeps the bootloader record beside it.
 */
using System.Text;

namespace MelreLor
{
    public class FWVersion
    {
        public enum ComparisionResult
        {
            Equal = 0,
            Invalid,
            Older,
            Yanger,
        }

        public byte[] fwID;
        public byte majorVersion;
        public byte minorVersion;
        public byte day;
        public byte month;
        public byte year;
        public byte buildIndex;

        /// <summary>
        /// ASCII text written into Data in place of a null fwID; its 11 characters fill bytes 0 to
        /// 10.
        /// </summary>
        public const string unknownFWID = "_____?_____";

        /// <summary>
        /// An X21 unit's version record: its hardware type and software number beside the
        /// version; an image of bootloader and application holds the application's.
        /// </summary>
        public ushort hardType;
        public byte softNum;
        public FWVersion bootloader;

        public FWVersion()
        {
        }

        public FWVersion(ushort hardType, byte softNum, byte majorVersion, byte minorVersion, int date, byte[] fwID, byte buildIndex)
        {
            this.hardType = hardType;
            this.softNum = softNum;
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
            this.fwID = fwID;
            this.buildIndex = buildIndex;
        }

        /// <summary>
        /// The record reports the application's version; the bootloader's record is reachable only
        /// through the bootloader field.
        /// </summary>
        public FWVersion(FWVersion bootloader, FWVersion application)
            : this(application.hardType, application.softNum, application.majorVersion, application.minorVersion, 0, application.fwID, application.buildIndex)
        {
            this.bootloader = bootloader;
        }

        public byte[] Data
        {
            get
            {

                // Layout: the ID starts at byte 0, then bytes 11 to 16 hold major, minor, day,
                // month, year and build index; ID bytes past 10 are overwritten by those fields.
                byte[] res = new byte[17];
                int i;

                byte[] buffer = fwID;
                if (buffer == null)
                    buffer = Encoding.ASCII.GetBytes(unknownFWID);
                for (i = 0; i < buffer.Length; i++)
                    res[i] = buffer[i];

                res[11] = majorVersion;
                res[12] = minorVersion;
                res[13] = day;
                res[14] = month;
                res[15] = year;
                res[16] = buildIndex;

                return res;
            }
        }

        /// <summary>
        /// Only records with byte-equal IDs of the same length are comparable; any other pair gives
        /// Invalid. buildIndex is never compared, so two builds that differ only there count as
        /// Equal.
        /// </summary>
        public ComparisionResult CompareToVersion(FWVersion version)
        {
            if (fwID == null || version.fwID == null || fwID.Length != version.fwID.Length)
                return ComparisionResult.Invalid;

            for (int i = 0; i < version.fwID.Length; i++)
                if (fwID[i] != version.fwID[i])
                    return ComparisionResult.Invalid;

            // Older means this record ranks below the argument and Yanger above it, deciding on
            // the first field that differs: major, minor, year, month, then day. For example, 2.05
            // against 2.03 gives Yanger without looking at the dates.
            if (majorVersion < version.majorVersion)
                return ComparisionResult.Older;
            else if (majorVersion > version.majorVersion)
                return ComparisionResult.Yanger;
            //------------------------------------------
            if (minorVersion < version.minorVersion)
                return ComparisionResult.Older;
            else if (minorVersion > version.minorVersion)
                return ComparisionResult.Yanger;
            //------------------------------------------
            if (year < version.year)
                return ComparisionResult.Older;
            else if (year > version.year)
                return ComparisionResult.Yanger;
            //------------------------------------------
            if (month < version.month)
                return ComparisionResult.Older;
            else if (month > version.month)
                return ComparisionResult.Yanger;
            //------------------------------------------
            if (day < version.day)
                return ComparisionResult.Older;
            else if (day > version.day)
                return ComparisionResult.Yanger;
            //------------------------------------------

            return ComparisionResult.Equal;
        }

        public override string ToString()
        {
            // For an ID starting with 'M' and build index 7, the build is shown as ".07" after the
            // ID. A build index of 0xFF adds "-Dev" before the numbers. Every number is printed
            // with at least two digits, so version 1.2 dated day 3, month 4, year 5 appears as
            // "01.02.03.04.05".
            if (fwID == null)
                return "UNKNOWN";
            else
                return Encoding.ASCII.GetString(fwID)
                    + (fwID[0] == 'M' || fwID[0] == 'H' || (fwID[0] == 'D' && buildIndex == 0xFE) ? "." + buildIndex.ToString("D2") : "")
                    + (buildIndex == 0xFF ? "-Dev " : " ") + majorVersion.ToString("D2") + "." + minorVersion.ToString("D2")
                    + "." + day.ToString("D2") + "." + month.ToString("D2") + "." + year.ToString("D2");
        }
    }
}
