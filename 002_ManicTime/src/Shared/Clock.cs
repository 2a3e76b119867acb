using System;

namespace Oblatix.ManicTime.Shared
{
    public static class Clock
    {
        /// <summary>The local time now.</summary>
        public static DateTime Now() => DateTime.Now;
    }
}
