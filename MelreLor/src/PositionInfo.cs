/*
 * Holds one position fix: its time, coordinates, satellite count, a position value and a speed.
 * Apart from the satellite count, each value is set once in the constructor, and two fixes are
 * equal only when all six values match.
 */
using System;

namespace MelreLor
{
    public class PositionInfo
    {
        public DateTime Timestamp { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public byte SattelitesCount { get; set; }
        public double Position { get; private set; }
        public double Speed { get; private set; }

        public PositionInfo(DateTime timestamp, double latitude, double longitude, byte sattelitesCount, double position, double speed)
        {
            this.Timestamp = timestamp;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.SattelitesCount = sattelitesCount;
            this.Position = position;
            this.Speed = speed;
        }

        public override bool Equals(object obj)
        {
            PositionInfo pos = obj as PositionInfo;
            if (pos == null)
                return false;
            // Doubles are compared exactly, so two fixes that differ in the last bit of a
            // coordinate count as different.
            return this.Timestamp.Equals(pos.Timestamp)
                && this.Latitude == pos.Latitude
                && this.Longitude == pos.Longitude
                && this.SattelitesCount == pos.SattelitesCount
                && this.Position == pos.Position
                && this.Speed == pos.Speed;
        }

        public override int GetHashCode()
        {
            // The hash uses only time and coordinates; equal fixes always share these, so it
            // agrees with Equals.
            return Timestamp.GetHashCode() ^ Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public override string ToString()
        {
            // Speed and the date part of the timestamp are left out of the text.
            return string.Format("{0} {1}/{2} {3}SAT {4}", this.Timestamp.ToString("HH:mm:ss"), this.Latitude, this.Longitude, this.SattelitesCount, this.Position);
        }
    }
}
