using System;
using System.Linq;

namespace Oblatix.ManicTime.Shared.Tags
{
    public static class TagUtil
    {
        public static string GetDisplayKey(string[] tags) => string.Join(", ", tags);

        /// <summary>
        /// The tags of a comma-separated combination, trimmed, without blanks, and each once whatever its
        /// casing (the first casing is kept): "Work, home,, HOME" gives ["Work", "home"].
        /// </summary>
        public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(string tagCombination)
            => (tagCombination ?? string.Empty).Split(',')
                .Select(t => t.Trim())
                .Where(t => t.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
    }
}
