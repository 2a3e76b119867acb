using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.Tags;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Shared.Tagging
{
    public enum TagMode
    {
        /// <summary>The new activities replace the parts of existing ones that they overlap.</summary>
        Replace
    }

    public class TagActivityToSave
    {
        /// <summary>A null id saves a new activity.</summary>
        public TagActivityToSave(int? activityId, string tags, string notes, ActivityTimeInterval interval)
        {
            ActivityId = activityId;
            Tags = tags;
            Notes = notes;
            Interval = interval;
        }

        public int? ActivityId { get; }

        /// <summary>The comma-separated tag combination.</summary>
        public string Tags { get; }

        public string Notes { get; }

        public ActivityTimeInterval Interval { get; }
    }

    /// <summary>
    /// Saves tag activities: each is named by its tag combination, which is its group list, made of one group per tag.
    /// </summary>
    public class TagService
    {
        private readonly LocalStore _localStore;

        public TagService(LocalStore localStore)
        {
            _localStore = localStore;
        }

        public Task SaveAsync(Timeline timeline, TagActivityToSave[] activities, TagMode mode, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            using var transaction = connection.BeginTransaction();
            var timelineId = LocalStore.GetTimelineId(connection, timeline.PublishKey)
                             ?? throw new InvalidOperationException($"There is no timeline {timeline.PublishKey}.");
            foreach (var activity in activities)
            {
                if (activity.ActivityId != null)
                    LocalStore.Execute(connection, "DELETE FROM Activity WHERE ActivityId = $p0 AND TimelineId = $p1", activity.ActivityId, timelineId);
                if (mode == TagMode.Replace)
                    Trim(connection, timelineId, activity.Interval);
                var tags = TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(activity.Tags);
                var combination = string.Join(", ", tags);
                var groupListId = LocalStore.GetOrAddGroupList(connection, timelineId, combination,
                    tags.Select(tag => LocalStore.GetOrAddGroup(connection, timelineId, tag)).ToArray());
                LocalStore.AddActivity(connection, timelineId, combination, activity.Interval.Start, activity.Interval.End, null, groupListId,
                    string.IsNullOrEmpty(activity.Notes) ? null : activity.Notes);
            }
            transaction.Commit();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cuts the interval out of the timeline's activities: those inside it go, those that overlap an end are
        /// shortened, and one that spans it is split in two.
        /// </summary>
        private static void Trim(SqliteConnection connection, long timelineId, ActivityTimeInterval interval)
        {
            var (start, end) = (LocalStore.ToStoreTime(interval.Start), LocalStore.ToStoreTime(interval.End));
            LocalStore.Execute(connection,
                "INSERT INTO Activity (TimelineId, Name, StartTime, EndTime, GroupId, GroupListId, Notes, ChangeSequence) " +
                "SELECT TimelineId, Name, $p2, EndTime, GroupId, GroupListId, Notes, ChangeSequence FROM Activity " +
                "WHERE TimelineId = $p0 AND StartTime < $p1 AND EndTime > $p2", timelineId, start, end);
            LocalStore.Execute(connection, "UPDATE Activity SET EndTime = $p1 WHERE TimelineId = $p0 AND StartTime < $p1 AND EndTime > $p1",
                timelineId, start);
            LocalStore.Execute(connection, "UPDATE Activity SET StartTime = $p2 WHERE TimelineId = $p0 AND StartTime >= $p1 AND StartTime < $p2 AND EndTime > $p2",
                timelineId, start, end);
            LocalStore.Execute(connection, "DELETE FROM Activity WHERE TimelineId = $p0 AND StartTime >= $p1 AND EndTime <= $p2", timelineId, start, end);
        }
    }
}
