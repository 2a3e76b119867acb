using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac
{
  /// <summary>
  /// Reads a timeline's activities for a time range, then fetches the group lists, groups and
  /// folders they refer to.
  /// </summary>
  public class ActivityReader
  {
    private readonly IActivityReportDatabase _activityReportDatabase;

    public ActivityReader(IActivityReportDatabase activityReportDatabase)
    {
      _activityReportDatabase = activityReportDatabase;
    }

    /// <summary>
    /// Each stage needs ids from the one before, so the lookups run one after another: activities,
    /// group lists, groups, folders. Cancellation is checked between stages.
    /// </summary>
    public async Task<ActivityReaderResult> GetActivitiesAsync(
      Timeline timeline,
      DateTime fromTime,
      DateTime toTime,
      CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();

      ActivityReaderResult result = new ActivityReaderResult();
      // Only this timeline's key is requested. A missing entry yields null and an empty result
      // rather than an error.
      ActivityReportActivity[] activities = (await this._activityReportDatabase.GetActivitiesAsync(
        new string[] { timeline.PublishKey },
        fromTime,
        toTime,
        cancellationToken)
        .ConfigureAwait(false))
        .GetValueOrDefault<string, ActivityReportActivity[]>(timeline.PublishKey);
      ActivityReportActivity[] activityReportActivityArray = activities;

      if (activityReportActivityArray != null)
      {
        // Add throws on a duplicate key, so a repeated activity id fails the whole read.
        activityReportActivityArray.Each<ActivityReportActivity>((Action<ActivityReportActivity>)
          (activity => result.Activities.Add(activity.ActivityId, activity)));

      }

      cancellationToken.ThrowIfCancellationRequested();
      // Only distinct, non-null group list ids are collected, and the query is skipped when there
      // are none.
      int[] array = result.Activities.Values.Where<ActivityReportActivity>
        ((Func<ActivityReportActivity, bool>)(activity => activity.GroupListId.HasValue))
        .Select<ActivityReportActivity, int>((Func<ActivityReportActivity, int>)(activity => activity.GroupListId.Value))
        .Distinct<int>().ToArray<int>();
      if (((IEnumerable<int>)array).Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetGroupListsAsync(
          timeline.PublishKey,
          array,
          cancellationToken).ConfigureAwait(false)).Each<ReportGroupList>((Action<ReportGroupList>)
            (groupList => result.GroupLists.Add(groupList.GroupListId, groupList)));
      }

      cancellationToken.ThrowIfCancellationRequested();
      // Groups are referenced directly by activities and also through group lists. The union of
      // both id sets means groups reached only through a list are loaded too.
      int[] array1 = result.Activities.Values.Where<ActivityReportActivity>
        ((Func<ActivityReportActivity, bool>)(activity => activity.GroupId.HasValue))
        .Select<ActivityReportActivity, int>((Func<ActivityReportActivity, int>)(activity => activity.GroupId.Value))
        .Union<int>(result.GroupLists.Values.SelectMany<ReportGroupList, int>
          ((Func<ReportGroupList, IEnumerable<int>>)(groupList => (IEnumerable<int>)groupList.GroupIds))).Distinct<int>()
        .ToArray<int>();
      if (((IEnumerable<int>)array1).Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetGroupsAsync(
          timeline.PublishKey,
          array1,
          cancellationToken).ConfigureAwait(false)).Each<ReportGroup>((Action<ReportGroup>)
            (group => result.Groups.Add(group.GroupId, group)));
      }

      cancellationToken.ThrowIfCancellationRequested();
      // Folders are loaded only for groups that were fetched and have a folder id.
      int[] array2 = result.Groups.Values.Where<ReportGroup>
        ((Func<ReportGroup, bool>)(group => group.FolderId.HasValue))
        .Select<ReportGroup, int>((Func<ReportGroup, int>)(group => group.FolderId.Value)).Distinct<int>().ToArray<int>();
      if (((IEnumerable<int>)array2).Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetFoldersAsync(
          timeline.PublishKey,
          array2,
          cancellationToken).ConfigureAwait(false)).Each<ReportFolder>((Action<ReportFolder>)
            (folder => result.Folders.Add(folder.FolderId, folder)));
      }

      return result;
    }
  }
}
