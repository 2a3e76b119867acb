using System;
using System.Linq;
using Oblatix.ManicTime.Shared.Tags;

namespace Oblatix.ManicTime.Shared.Tags.Labels
{
    /// <summary>Label tags mark a tag combination; they are matched in any casing.</summary>
    public static class TagLabels
    {
        public const string Billable = "Billable";

        public static bool IsBillable(string tagCombination)
            => TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tagCombination)
                .Contains(Billable, StringComparer.OrdinalIgnoreCase);
    }
}
