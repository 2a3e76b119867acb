/*
 * Builds export rows for activities: a fixed header and one line per activity, in matching column
 * order.
 */
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;

namespace ManicTime.Mac
{
  public class ActivityReaderResultExport
  {
    public static string[] CreateExportHeader()
    {
      return new string[]
      {
        "Name",
        "Start",
        "End",
        "Duration",
        "Process"
      };
    }

    public static object[] CreateExportLine(ActivityReportActivity activity, string groupTitle)
    {
      // A new formatter is made on every call. Duration is EndTime minus StartTime, and the fifth
      // column, headed Process, holds the groupTitle that is passed in.
      ExportTableGeneratorFormatter tableGeneratorFormatter = new ExportTableGeneratorFormatter();
      return new object[]
      {
        tableGeneratorFormatter.GetStringValue(activity.Name),
        tableGeneratorFormatter.FormatAsDateTime(activity.StartTime),
        tableGeneratorFormatter.FormatAsDateTime(activity.EndTime),
        tableGeneratorFormatter.FormatAsDuration(activity.EndTime - activity.StartTime),
        tableGeneratorFormatter.GetStringValue(groupTitle)
      };
    }
  }
}
