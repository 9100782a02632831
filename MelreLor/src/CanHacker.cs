namespace MelreLor
{
    /// <summary>
    /// CANHacker compatibility state shared by the CAN analyzer: the CAN ID that loads preselect and
    /// the export writes, and whether a loaded text log carried CANHacker 4.0 R/T flags.
    /// </summary>
    public static class CanHacker
    {
        public static uint x21ProtocolID;
        public static bool CanHacker4_0;
    }
}
