/*
 * Lets the user pick a date range and a timeline kind, then writes that timeline's activities to a
 * CSV file chosen in a save sheet. Both date pickers start at today. On Export the save panel
 * opens as a sheet, and only an OK response reads the pickers and the dropdown, fetches the
 * matching timeline and its activities, and streams a header plus one line per activity to the
 * file. Whether or not a timeline matched, the window then closes, and its close handler orders it
 * out and disposes it.
 */
using System;
using System.Linq;
using System.Threading;
using Foundation;
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DataExport;
using Oblatix.ManicTime.Shared.DataExport.File;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using ManicTime.Client;
using ManicTime.Client.DataExport;

namespace ManicTime.Mac
{
    [Register ("ExportDataViewController")]
    public class ExportDataViewController : NSWindowController
    {
		private ActivityReader _activityReader;
		/// <summary>
		/// Replaced on each confirmed export. Its token is passed only to the timeline and activity
		/// reads, while opening and writing the file use CancellationToken.None.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private ITimelineService _timelineService;
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly FileDataExportService _fileDataExportService;

		#region Constructors

		// Called when created from unmanaged code
		public ExportDataViewController (IntPtr handle) : base (handle)
        {
        }

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ExportDataViewController (NSCoder coder) : base (coder)
        {
        }

		// Call to load from the XIB/NIB file
		public ExportDataViewController (ActivityReader activityReader,
		                                 ITimelineService timelineService,
		                                 GlobalAppSettings globalAppSettings,
		                                 FileDataExportService fileDataExportService) : base ("ExportDataView")
		{
			_timelineService = timelineService;
			_globalAppSettings = globalAppSettings;
			_fileDataExportService = fileDataExportService;
			_activityReader = activityReader;
		}

		#endregion

		[Outlet]
		NSDatePicker FromDate { get; set; }

		[Outlet]
		NSPopUpButton TimelinesDropdown { get; set; }

		[Outlet]
		NSDatePicker ToDate { get; set; }

		//strongly typed window accessor
		public new ExportDataView Window {
			get {
				return (ExportDataView)base.Window;
			}
		}

		public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Both pickers start at today's local midnight, so an untouched dialog exports just
            // the current day.
            FromDate.DateValue = DateTime.Now.Date.ToNSDate();
            ToDate.DateValue = DateTime.Now.Date.ToNSDate();

			// close the window when the dialog is closed
			Window.WillClose += (sender, e) =>
			{
				Window.OrderOut(this);
				Window.Dispose();
				base.Dispose();
			};
		}

		private string GetTimelineTypeName()
		{
			// Titles are compared exactly. Tags is the default, so any title other than the three
			// below, including a Tags entry, maps to the tags timeline.
			string timelineTypeName = "ManicTime/Tags";

			if (TimelinesDropdown.SelectedItem.Title == "Applications")
			{
				timelineTypeName = "ManicTime/Applications";
			}

			if (TimelinesDropdown.SelectedItem.Title == "Documents")
			{
				timelineTypeName = "ManicTime/Documents";
			}

			if (TimelinesDropdown.SelectedItem.Title == "Computer usage")
			{
				timelineTypeName = "ManicTime/ComputerUsage";
			}

			return timelineTypeName;
		}

		[Action ("OnCancel:")]
		void OnCancel(NSObject sender)
		{
			Window.Close();
		}

		[Action ("OnExport:")]
		void OnExport(NSObject sender)
		{
			NSSavePanel dlg = new NSSavePanel();
            dlg.Title = "Save CSV File";
            dlg.NameFieldStringValue = "ManicTimeData_" + Clock.Now().Date.ToString("yyyy-MM-dd") + ".csv";

			dlg.BeginSheet(Window, async (result) =>
            {
                // A cancelled save returns here without closing the export window, so the user can
                // choose again.
                if (result != (long)NSModalResponse.OK)
                    return;

                string timelineTypeName = GetTimelineTypeName();
                DateTime fromDateTime = FromDate.DateValue.ToDateTime().Date;
                // The end is the midnight after the chosen To day. Picking the same day in both
                // pickers therefore covers that whole day, from its midnight to the next.
                DateTime toDateTime = ToDate.DateValue.ToDateTime().Date.AddDays(1);

                _cancellationTokenSource = new CancellationTokenSource();
                // Takes the first timeline whose schema type name equals the mapped name. If none
                // matches, nothing is written, but the window still closes below.
                var timeline = (await _timelineService.GetTimelinesAsync(_cancellationTokenSource.Token)).FirstOrDefault(f => f.Schema.Type.Name == timelineTypeName);
				if (timeline != null)
				{
					var activities = await _activityReader.GetActivitiesAsync(
						timeline,
						fromDateTime,
						toDateTime,
						_cancellationTokenSource.Token);

					var appSettings = _globalAppSettings.GetSnapshot();
					var exportSettings = appSettings.GetExportSettings();
                        
					using (var dataExport = await _fileDataExportService.OpenAsync(
						dlg.Filename,
						ExportType.TimelineActivities,
						exportSettings,
						CancellationToken.None))
					{
						await dataExport.WriteLineAsync(ActivityReaderResultExport.CreateExportHeader(), CancellationToken.None);
						foreach (var activity in activities.Activities.Select(i => i.Value))
						{
							string activityGroupName;
							// Tag activities are labelled with the name of their group list, and
							// all other kinds with the name of their group.
							if (timelineTypeName == "ManicTime/Tags")
							{
								activityGroupName = activities.GroupLists.FirstOrDefault(groupList => activity.GroupListId == groupList.Value.GroupListId).Value.Name;
							}
							else
							{
								activityGroupName = activities.Groups.FirstOrDefault(group => activity.GroupId == group.Value.GroupId).Value.Name;
							}
							await dataExport.WriteLineAsync(ActivityReaderResultExport.CreateExportLine(activity, activityGroupName), CancellationToken.None);
						}
					}
				}

				// when done ....
				Window.Close();

			});



		}

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so calling this again does nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (FromDate != null)
			{
				FromDate.Dispose();
				FromDate = null;
			}

			if (ToDate != null)
			{
				ToDate.Dispose();
				ToDate = null;
			}

			if (TimelinesDropdown != null)
			{
				TimelinesDropdown.Dispose();
				TimelinesDropdown = null;
			}
		}
    }
}
