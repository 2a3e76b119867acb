/*
 * Converts DateTime to and from NSDate through the seconds since the Foundation reference instant,
 * which is held here as a local-kind DateTime.
 */
using System;
using Foundation;

namespace ManicTime.Mac
{
    public static class NSDateExtensions
    {
        static DateTime nsRef =
            new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);

        public static double SecondsSinceNSRefenceDate(this DateTime dt)
        {
            // Subtraction ignores Kind, so a value 90 seconds after the reference gives 90.0
            // whatever that value's Kind is.
            return (dt - nsRef).TotalSeconds;
        }

        public static NSDate ToNSDate(this DateTime dt)
        {
            return NSDate.FromTimeIntervalSinceReferenceDate(dt.SecondsSinceNSRefenceDate());
        }

        public static DateTime ToDateTime(this NSDate nsDate)
        {
            return nsRef.AddSeconds(nsDate.SecondsSinceReferenceDate);
        }

    }
}
