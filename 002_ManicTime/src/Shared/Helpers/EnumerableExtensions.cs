using System;
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item in order, at once; an exception stops the loop.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsIgnoringCase(this string value, string other)
            => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
