/*
 * Holds one day's sent and received byte counts; equality and hashing use only the date, so
 * same-date records match whatever their counts.
 */
using System;

namespace RenbeLia.MBN
{
    public class DailyDataUsage : IEquatable<DailyDataUsage>
    {
        public DateTime date { get; set; }
        public UInt64 ByteSent { get; set; }
        public UInt64 ByteRecv { get; set; }

        public bool Equals(DailyDataUsage other)
        {
            if (other == null)
            {
                return false;
            }
            // Compares the full DateTime, so the same calendar day with different times of day is
            // not equal.
            return (this.date == other.date);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DailyDataUsage);
        }

        public override int GetHashCode()
        {
            return this.date.GetHashCode();
        }
    }
}
