/*
 * Holds what ActivityReader loads: activities, groups, group lists and folders, each keyed by its
 * own id. The get-only dictionaries are created once and are only filled, never replaced.
 */
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using System.Collections.Generic;

namespace ManicTime.Mac
{
  public class ActivityReaderResult
  {
    public IDictionary<int, ActivityReportActivity> Activities { get; } = new Dictionary<int, ActivityReportActivity>();

    public IDictionary<int, ReportGroup> Groups { get; } = new Dictionary<int, ReportGroup>();

    public IDictionary<int, ReportGroupList> GroupLists { get; } = new Dictionary<int, ReportGroupList>();

    public IDictionary<int, ReportFolder> Folders
    {
      get;
    } = new Dictionary<int, ReportFolder>();
  }
}
