using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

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

        public string Notes { get; set; }
    }

    public class TimelineReport
    {
        public string TimelineKey { get; set; }
    }

    /// <summary>The reports read the local store directly, so a timeline's report is always up to date.</summary>
    public class ActivityReportDatabase : IActivityReportDatabase, IEntityReportDatabase
    {
        /// <summary>
        /// An unknown publish key makes the subquery null, so no row matches and the result is
        /// empty rather than an error.
        /// </summary>
        private const string TimelineOfKey = "TimelineId = (SELECT TimelineId FROM Timeline WHERE PublishKey = $p0)";

        private readonly LocalStore _localStore;

        public ActivityReportDatabase(LocalStore localStore)
        {
            _localStore = localStore;
        }

        /// <summary>
        /// The same instance serves both interfaces.
        /// </summary>
        public IEntityReportDatabase EntityReportDatabase => this;

        /// <summary>The local times <paramref name="from"/> and <paramref name="to"/> bound the range; activities are in start order.</summary>
        public Task<IReadOnlyDictionary<string, ActivityReportActivity[]>> GetActivitiesAsync(string[] timelineKeys, DateTime from, DateTime to, CancellationToken cancellationToken)
        {
            // Opened per call and closed on return; every result is read into lists first, so
            // nothing uses the connection afterwards.
            using var connection = _localStore.Open();
            // Distinct keeps a repeated key from making ToDictionary throw. Overlap is strict: an
            // activity ending exactly at from, or starting exactly at to, is left out. new
            // DateTimeOffset follows Kind, so a local 09:00 at UTC+2 is bound as 07:00 UTC, while
            // a Utc DateTime is taken as it is.
            IReadOnlyDictionary<string, ActivityReportActivity[]> activities = timelineKeys.Distinct().ToDictionary(key => key, key => LocalStore.Query(connection,
                $"SELECT ActivityId, GroupListId, GroupId, Name, StartTime, EndTime, Notes FROM Activity WHERE {TimelineOfKey} AND StartTime < $p2 AND EndTime > $p1 ORDER BY StartTime, ActivityId",
                r => new ActivityReportActivity
                {
                    ActivityId = r.GetInt32(0),
                    GroupListId = r.IsDBNull(1) ? null : r.GetInt32(1),
                    GroupId = r.IsDBNull(2) ? null : r.GetInt32(2),
                    Name = r.IsDBNull(3) ? null : r.GetString(3),
                    StartTime = LocalStore.FromStoreTime(r.GetInt64(4)),
                    EndTime = LocalStore.FromStoreTime(r.GetInt64(5)),
                    Notes = r.IsDBNull(6) ? null : r.GetString(6)
                },
                key, LocalStore.ToStoreTime(new DateTimeOffset(from)), LocalStore.ToStoreTime(new DateTimeOffset(to))).ToArray());
            // All the work is done synchronously; the returned task is already complete and the
            // token is never checked.
            return Task.FromResult(activities);
        }

        /// <summary>
        /// Nothing to wait for, since the reports read the store live; an unknown key still gets a
        /// report.
        /// </summary>
        public Task<TimelineReport> GetReportAsync(string timelineKey, CancellationToken cancellationToken)
            => Task.FromResult(new TimelineReport { TimelineKey = timelineKey });

        public Task<IEnumerable<ReportGroupList>> GetGroupListsAsync(string timelineKey, int[] groupListIds, CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            // Lookup binds the key as $p0 and the ids from $p1 on: ids [4, 9] give "GroupListId IN
            // ($p1, $p2)". Ids belonging to another timeline are not returned.
            var groupLists = Lookup(connection, "GroupListId, Name FROM GroupList", "GroupListId", timelineKey, groupListIds,
                r => new ReportGroupList { GroupListId = r.GetInt32(0), Name = r.GetString(1) });
            // A list without GroupListGroup rows gets an empty array.
            foreach (var groupList in groupLists)
                groupList.GroupIds = LocalStore.Query(connection, "SELECT GroupId FROM GroupListGroup WHERE GroupListId = $p0", r => r.GetInt32(0), groupList.GroupListId).ToArray();
            return Task.FromResult<IEnumerable<ReportGroupList>>(groupLists);
        }

        public Task<IEnumerable<ReportGroup>> GetGroupsAsync(string timelineKey, int[] groupIds, CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            // FolderId is null for a group outside any folder.
            return Task.FromResult<IEnumerable<ReportGroup>>(Lookup(connection, "GroupId, Name, FolderId FROM ActivityGroup", "GroupId", timelineKey, groupIds,
                r => new ReportGroup { GroupId = r.GetInt32(0), Name = r.GetString(1), FolderId = r.IsDBNull(2) ? null : r.GetInt32(2) }));
        }

        public Task<IEnumerable<ReportFolder>> GetFoldersAsync(string timelineKey, int[] folderIds, CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            return Task.FromResult<IEnumerable<ReportFolder>>(Lookup(connection, "FolderId FROM Folder", "FolderId", timelineKey, folderIds,
                r => new ReportFolder { FolderId = r.GetInt32(0) }));
        }

        /// <summary>The timeline's entities with those ids.</summary>
        private static List<T> Lookup<T>(SqliteConnection connection, string columnsAndTable, string idColumn, string timelineKey, int[] ids, Func<SqliteDataReader, T> read)
            => LocalStore.Query(connection, $"SELECT {columnsAndTable} WHERE {TimelineOfKey} AND {idColumn} IN ({LocalStore.InList(1, ids.Length)})",
                read, ids.Cast<object>().Prepend(timelineKey).ToArray());
    }
}
