using System;

namespace Oblatix.ManicTime.Shared.ObservableClocks
{
    /// <summary>
    /// Now always has a zero offset; convert it before showing local time.
    /// </summary>
    public static class ObservableClock
    {
        /// <summary>The UTC time now.</summary>
        public static DateTimeOffset Now => DateTimeOffset.UtcNow;
    }
}
