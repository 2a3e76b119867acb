using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Tags;
using Oblatix.ManicTime.Shared.Tags.Labels;

namespace Oblatix.ManicTime.Shared.Reporting.ReportQueries.RecentTags
{
    public class GetRecentTagsQuery
    {
        public GetRecentTagsQuery(string[] timelineKeys)
        {
            TimelineKeys = timelineKeys;
        }

        public string[] TimelineKeys { get; }
    }

    /// <summary>A tag combination used recently; a higher ChangeSequence is more recent.</summary>
    public class RecentTag
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }

        public int ChangeSequence { get; set; }

        public string TagCombination { get; set; }
    }

    /// <summary>
    /// The tag combinations last saved on the timelines, each with the notes it was saved with, latest first.
    /// The billable label is not among the Tags (only in TagCombination); a combination of labels alone is left out.
    /// </summary>
    public class RecentTagsReport
    {
        private const int Count = 20;

        private readonly LocalStore _localStore;

        public RecentTagsReport(LocalStore localStore)
        {
            _localStore = localStore;
        }

        public Task<IEnumerable<RecentTag>> GetAsync(GetRecentTagsQuery query, CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            var recent = LocalStore.Query(connection,
                "SELECT l.Name, a.Notes, MAX(a.ChangeSequence) FROM Activity a JOIN GroupList l ON l.GroupListId = a.GroupListId " +
                $"JOIN Timeline t ON t.TimelineId = a.TimelineId WHERE t.PublishKey IN ({LocalStore.InList(0, query.TimelineKeys.Length)}) " +
                "GROUP BY a.GroupListId, IFNULL(a.Notes, '') ORDER BY 3 DESC",
                r => new RecentTag
                {
                    TagCombination = r.GetString(0),
                    Tags = TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(r.GetString(0))
                        .Where(t => !t.Equals(TagLabels.Billable, StringComparison.OrdinalIgnoreCase)).ToArray(),
                    Notes = r.IsDBNull(1) ? null : r.GetString(1),
                    ChangeSequence = r.GetInt32(2)
                },
                query.TimelineKeys.Cast<object>().ToArray());
            return Task.FromResult<IEnumerable<RecentTag>>(recent.Where(t => t.Tags.Length > 0).Take(Count).ToArray());
        }
    }
}
