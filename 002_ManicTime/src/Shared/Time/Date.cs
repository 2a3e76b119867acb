using System;
using System.Globalization;

namespace Oblatix.ManicTime.Shared.Time
{
    /// <summary>A calendar day, written as yyyy-MM-dd.</summary>
    public readonly record struct Date(DateOnly Value) : IComparable<Date>
    {
        private const string Format = "yyyy-MM-dd";

        public DayOfWeek DayOfWeek => Value.DayOfWeek;

        public Date AddDays(int days) => new Date(Value.AddDays(days));

        public int CompareTo(Date other) => Value.CompareTo(other.Value);

        public static bool operator <(Date left, Date right) => left.CompareTo(right) < 0;

        public static bool operator >(Date left, Date right) => left.CompareTo(right) > 0;

        public override string ToString() => Value.ToString(Format, CultureInfo.InvariantCulture);

        public static bool TryParse(string text, out Date date)
        {
            var parsed = DateOnly.TryParseExact(text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value);
            date = new Date(value);
            return parsed;
        }
    }
}
