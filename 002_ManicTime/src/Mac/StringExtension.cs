/*
 * Trims the spaces around each comma-separated tag and rejoins them with ", ", so " a ,b,  c"
 * becomes "a, b, c".
 */
using System;
using System.Linq;

namespace ManicTime.Mac
{
    public static class StringExtension
    {
        public static string CleanTagString(this string value)
        {
            return String.Join(", ", value.Split(',').Select(f => f.Trim()));
        }
    }
}
