using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.Tags;

namespace Oblatix.ManicTime.Shared.Tags.Validation
{
    /// <summary>A tag combination that the approved lists allow.</summary>
    public class ApprovedTag
    {
        private ApprovedTag(string[] tags)
        {
            Tags = tags;
        }

        public string[] Tags { get; }

        /// <summary>Null when the combination holds no tag.</summary>
        public static ApprovedTag Parse(string tagCombination)
        {
            var tags = TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tagCombination);
            return tags.Length == 0 ? null : new ApprovedTag(tags);
        }
    }

    public class ApprovedTagsContainer
    {
        private readonly ApprovedTag[] _approvedTags;
        private readonly StringComparer _comparer;

        private ApprovedTagsContainer(ApprovedTag[] approvedTags, StringComparer comparer)
        {
            _approvedTags = approvedTags;
            _comparer = comparer;
        }

        public static ApprovedTagsContainer Build(ApprovedTag[] approvedTags, bool caseSensitive)
            => new ApprovedTagsContainer(approvedTags, caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when the tags, in any order, are exactly one approved combination. With no approved
        /// combinations every tag is allowed.
        /// </summary>
        public bool IsApproved(IEnumerable<string> tags)
        {
            if (_approvedTags.Length == 0)
                return true;
            var set = new HashSet<string>(tags, _comparer);
            return _approvedTags.Any(approved => set.SetEquals(approved.Tags));
        }
    }
}
