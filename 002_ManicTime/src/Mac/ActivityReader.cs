/*
 * Loads one timeline's activities between two times, then fetches the rows they refer to in
 * stages: group lists named by activities, groups named by activities or by those group lists, and
 * folders named by those groups. Each stage reads the ids that the previous stage stored in the
 * shared ActivityReaderResult, so the stages must keep this order. Cancellation is checked before
 * each stage.
 */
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
  public class ActivityReader
  {
    private readonly IActivityReportDatabase _activityReportDatabase;

    public ActivityReader(IActivityReportDatabase activityReportDatabase)
    {
      _activityReportDatabase = activityReportDatabase;
    }

    public async Task<ActivityReaderResult> GetActivitiesAsync(
      Timeline timeline,
      DateTime fromTime,
      DateTime toTime,
      CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();

      ActivityReaderResult result = new ActivityReaderResult();
      // The query takes a list of publish keys and answers per key; only this timeline's key is
      // sent, and its array is then picked out of the returned map.
      ActivityReportActivity[] activities = (await this._activityReportDatabase.GetActivitiesAsync(
        new string[] { timeline.PublishKey },
        fromTime,
        toTime,
        cancellationToken)
        .ConfigureAwait(false))
        .GetValueOrDefault<string, ActivityReportActivity[]>(timeline.PublishKey);

      // With no entry, Activities stays empty, so the later stages find no ids and skip their
      // queries. Dictionary.Add throws if two activities share an ActivityId.
      if (activities != null)
      {
        activities.Each<ActivityReportActivity>(
          activity => result.Activities.Add(activity.ActivityId, activity));

      }

      cancellationToken.ThrowIfCancellationRequested();
      int[] groupListIds = result.Activities.Values.Where<ActivityReportActivity>
        (activity => activity.GroupListId.HasValue)
        .Select<ActivityReportActivity, int>(activity => activity.GroupListId.Value)
        .Distinct<int>().ToArray<int>();
      // An empty id set skips the database call altogether.
      if (groupListIds.Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetGroupListsAsync(
          timeline.PublishKey,
          groupListIds,
          cancellationToken).ConfigureAwait(false)).Each<ReportGroupList>(
            groupList => result.GroupLists.Add(groupList.GroupListId, groupList));
      }

      cancellationToken.ThrowIfCancellationRequested();
      // Groups are gathered from two sources, so a group that is reachable only through a group
      // list still gets loaded. For example, an activity in group 3 plus a group list holding
      // groups 3 and 7 gives the ids 3 and 7.
      int[] groupIds = result.Activities.Values.Where<ActivityReportActivity>
        (activity => activity.GroupId.HasValue)
        .Select<ActivityReportActivity, int>(activity => activity.GroupId.Value)
        .Union<int>(result.GroupLists.Values.SelectMany<ReportGroupList, int>
          (groupList => groupList.GroupIds)).Distinct<int>()
        .ToArray<int>();
      if (groupIds.Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetGroupsAsync(
          timeline.PublishKey,
          groupIds,
          cancellationToken).ConfigureAwait(false)).Each<ReportGroup>(
            group => result.Groups.Add(group.GroupId, group));
      }

      cancellationToken.ThrowIfCancellationRequested();
      // Folder ids come only from the loaded groups, which is why this stage runs after the group
      // stage.
      int[] folderIds = result.Groups.Values.Where<ReportGroup>
        (group => group.FolderId.HasValue)
        .Select<ReportGroup, int>(group => group.FolderId.Value).Distinct<int>().ToArray<int>();
      if (folderIds.Any<int>())
      {
        (await this._activityReportDatabase.EntityReportDatabase.GetFoldersAsync(
          timeline.PublishKey,
          folderIds,
          cancellationToken).ConfigureAwait(false)).Each<ReportFolder>(
            folder => result.Folders.Add(folder.FolderId, folder));
      }

      return result;
    }
  }
}
