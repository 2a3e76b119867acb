using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport
{
    public interface IActivityReportDatabase
    {
        /// <summary>The activities of each timeline (by PublishKey) that overlap the range.</summary>
        Task<IReadOnlyDictionary<string, ActivityReportActivity[]>> GetActivitiesAsync(string[] timelineKeys, DateTime from, DateTime to, CancellationToken cancellationToken);

        IEntityReportDatabase EntityReportDatabase { get; }

        /// <summary>The timeline's report, once it is up to date with the timeline.</summary>
        Task<TimelineReport> GetReportAsync(string timelineKey, CancellationToken cancellationToken);
    }

    public interface IEntityReportDatabase
    {
        Task<IEnumerable<ReportGroupList>> GetGroupListsAsync(string timelineKey, int[] groupListIds, CancellationToken cancellationToken);

        Task<IEnumerable<ReportGroup>> GetGroupsAsync(string timelineKey, int[] groupIds, CancellationToken cancellationToken);

        Task<IEnumerable<ReportFolder>> GetFoldersAsync(string timelineKey, int[] folderIds, CancellationToken cancellationToken);
    }

    public class ActivityReportActivity
    {
        public int ActivityId { get; set; }

        public int? GroupListId { get; set; }

        public int? GroupId { get; set; }

        public string Name { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }
    }

    public class TimelineReport
    {
        public string TimelineKey { get; set; }
    }

    public class ActivityReportDatabase : IActivityReportDatabase, IEntityReportDatabase
    {
        private const string Issue = "Local store, tracking with the plug-ins, off the record, the away window, export to CSV";

        public IEntityReportDatabase EntityReportDatabase => this;

        public Task<IReadOnlyDictionary<string, ActivityReportActivity[]>> GetActivitiesAsync(string[] timelineKeys, DateTime from, DateTime to, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issue);

        public Task<TimelineReport> GetReportAsync(string timelineKey, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issue);

        public Task<IEnumerable<ReportGroupList>> GetGroupListsAsync(string timelineKey, int[] groupListIds, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issue);

        public Task<IEnumerable<ReportGroup>> GetGroupsAsync(string timelineKey, int[] groupIds, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issue);

        public Task<IEnumerable<ReportFolder>> GetFoldersAsync(string timelineKey, int[] folderIds, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issue);
    }
}
