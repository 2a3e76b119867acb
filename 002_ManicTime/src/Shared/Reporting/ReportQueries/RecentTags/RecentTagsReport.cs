using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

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

    public class RecentTagsReport
    {
        public Task<IEnumerable<RecentTag>> GetAsync(GetRecentTagsQuery query, CancellationToken cancellationToken)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
