/*
 * Runs the away window, which asks the user how to tag a span of time and saves the answer to the
 * tags timeline. If no range is supplied, the span is the hour before the controller was
 * constructed. Three subscribed events fill the form: a recent entry replaces tags, notes and
 * billable state, a single tag is appended to the tag list, and notes replace the notes text. On
 * load the window shows the span, builds the recent-tags list and combo box from approved tag
 * combinations, and enables suspending away notifications only when settings allow. OK validates
 * and saves the tags, then starts a background server sync; the suspend menu items record a
 * suspension and close the window.
 */
using System;
using System.Threading;
using System.Linq;
using ManicTime.Client;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.Settings;
using ManicTime.Client.TagCombinations;
using AppKit;
using CoreGraphics;
using Foundation;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Reporting.ReportQueries.RecentTags;
using Oblatix.ManicTime.Shared.Tags;
using Oblatix.ManicTime.Shared.Tags.Labels;
using Oblatix.ManicTime.Shared.Tags.Validation;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Task = System.Threading.Tasks.Task;

namespace ManicTime.Mac
{
	[Register ("AwayWindowController")]
	public class AwayWindowController : NSWindowController
	{
		#region Private Variables
		private TagCombinationListCache _tagCombinationListCache;
		private RecentTagsReport _recentTagsReport;
		private ITimelineService _timelineService;
		private TagService _tagService;
		private Timeline _tagTimeline;
		private IActivityReportDatabase _activityReportDatabase;
		private IDisposable _tagWindowRecentTagSelectedEventSubscription;
		private IDisposable _tagWindowSingleTagSelectedEventSubscription;
		private IDisposable _tagWindowNotesSelectedEventSubscription;
		private Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;
		private ServerSyncService _serverSyncService;
		private readonly SuspendAwayNotificationService _suspendAwayNotificationService;
		private ApprovedTagsContainer _approvedTagsContainer;
		/// <summary>
		/// Both bounds come from DateTime.Now converted with the local offset; Initialize or Update
		/// replace them.
		/// </summary>
		private DateTimeOffset _start = DateTime.Now.AddHours(-1);
		private DateTimeOffset _end = DateTime.Now;
		/// <summary>
		/// Recent tags left after filtering to approved combinations; stays null when there is no
		/// tags timeline.
		/// </summary>
		private RecentTagViewModel[] _allowedRecentTags;
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public AwayWindowController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public AwayWindowController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public AwayWindowController(TagCombinationListCache tagCombinationListCache,
			RecentTagsReport recentTagsReport,
			ITimelineService timelineService,
			TagService tagService,
			IActivityReportDatabase activityReportDatabase,
			IObservable<TagWindowRecentTagSelectedEvent> tagWindowRecentTagSelectedEvent,
			IObservable<TagWindowSingleTagSelectedEvent> tagWindowTagSelectedEvent,
			IObservable<TagWindowNotesSelectedEvent> tagWindowNotesSelectedEvent,
			Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings,
			ServerSyncService serverSyncService,
			SuspendAwayNotificationService suspendAwayNotificationService) : base("AwayWindow")
		{
			_tagCombinationListCache = tagCombinationListCache;
			_recentTagsReport = recentTagsReport;
			_timelineService = timelineService;
			_tagService = tagService;
			_activityReportDatabase = activityReportDatabase;
			_globalAppSettings = globalAppSettings;
			_serverSyncService = serverSyncService;
			_suspendAwayNotificationService = suspendAwayNotificationService;

			_tagWindowRecentTagSelectedEventSubscription = tagWindowRecentTagSelectedEvent.Subscribe(
				args =>
				{
					// Fills the whole form from the chosen recent entry, overwriting anything the
					// user typed.
					cbTags.StringValue = args.SelectedTag.DisplayName;
					txtNotes.Value = args.SelectedTag.Notes ?? "";
					cbBillable.State = args.SelectedTag.IsBillable ? NSCellStateValue.On : NSCellStateValue.Off;
				});

			_tagWindowSingleTagSelectedEventSubscription = tagWindowTagSelectedEvent.Subscribe(
				args =>
				{
					// Rebuilds the comma-separated tag list and appends the tag only if it is not
					// already present, compared case-insensitively. For example, "Work,  Home"
					// plus "home" is left untouched, while "Work,  Home" plus "Mail" becomes
					// "Work, Home, Mail".
					var selectedTags = cbTags.StringValue.Split(',')
						.Select(t => t.Trim())
						.Where(t => !string.IsNullOrWhiteSpace(t))
						.ToList();

					if (selectedTags.Any(t => string.Compare(t, args.SelectedTag, StringComparison.OrdinalIgnoreCase) == 0))
						return;

					selectedTags.Add(args.SelectedTag);

					cbTags.StringValue = string.Join(", ", selectedTags.ToArray());
				});

			_tagWindowNotesSelectedEventSubscription = tagWindowNotesSelectedEvent.Subscribe(
				args =>
				{
					txtNotes.Value = args.SelectedNotes ?? "";
				});
		}
		#endregion

		#region Lifecycle
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			OnLoad();
		}

		public new AwayWindow Window {
			get { return (AwayWindow)base.Window; }
		}
		#endregion

		#region Internal/Protected Methods

		/// <summary>
		/// Only stores the range; the labels pick it up when OnLoad runs, so this suits a
		/// controller whose window has not loaded yet.
		/// </summary>
		public void Initialize(DateTimeOffset startTime, DateTimeOffset endTime)
		{
			_start = startTime;
			_end = endTime;
		}

		/// <summary>
		/// Unlike Initialize, this also rewrites the duration and from-to labels, so the window's
		/// outlets must already be loaded.
		/// </summary>
		internal void Update(DateTimeOffset start, DateTimeOffset end)
		{
			_start = start;
			_end = end;

			lblDuration.StringValue = TimeSpanHelper.ToShortLocalizedString(_end - _start, true);
			lblFromTo.StringValue = _start.DateTime.ToShortTimeString() + " - " + _end.DateTime.ToShortTimeString();
		}
		public void OnLoad()
		{
			var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

			// A setting counts as enforced when it cannot be updated and is on. Either enforced
			// setting, or editing being disallowed, disables suspending; for example, a locked
			// show-away-view-always setting that is on greys out the suspend button even when
			// editing is allowed.
			var allowNotificationAwayEnforced = !globalAppSettingsSnapshot.CanUpdatePrivacyAndNotificationsComingFromAwayNotification()
				&& globalAppSettingsSnapshot.GetPrivacyAndNotificationsComingFromAwayNotification();
			var showAwayViewAlwaysEnforced = !globalAppSettingsSnapshot.CanUpdate("tracking.showAwayViewAlwaysAfterUnlock")
				&& globalAppSettingsSnapshot.ShowAwayViewAlwaysAfterUnlock();

			SuspendBtn.Enabled = globalAppSettingsSnapshot.GetGeneralAllowEditSettings() && !allowNotificationAwayEnforced && !showAwayViewAlwaysEnforced;

			// Duration is the short localized form of end minus start; the from-to label shows
			// each bound's clock time in the short time format.
			lblDuration.StringValue = TimeSpanHelper.ToShortLocalizedString(_end - _start, true);
			lblFromTo.StringValue = _start.DateTime.ToShortTimeString() + " - " + _end.DateTime.ToShortTimeString();

			LoadTags();

			Window.ReleasedWhenClosed = true;
			// The teardown disposes data sources before their views and unsubscribes the three
			// events so they stop writing to outlets being released. The recent tags view only has
			// a data source when a tags timeline was found, hence the null check.
			Window.WillClose += (sender, e) =>
			{
				if (cvRecentTags.DataSource != null)
					cvRecentTags.DataSource.Dispose();
				cvRecentTags.Dispose();
				cbTags.DataSource.Dispose();
				cbTags.Dispose();

				_tagWindowRecentTagSelectedEventSubscription.Dispose();
				_tagWindowSingleTagSelectedEventSubscription.Dispose();
				_tagWindowNotesSelectedEventSubscription.Dispose();

				Window.OrderOut(this);

				Window.Dispose();
				Dispose();
			};
		}

		private void LoadTags()
		{
			// Blocks on the asynchronous timeline list; the recent tags report below is read the
			// same blocking way.
			var timelines = _timelineService.GetTimelinesAsync(CancellationToken.None).Result;
			// Tagging needs the timeline whose schema type is "ManicTime/Tags". If there is none,
			// no recent tags are shown, and OK says that the tags can't be saved.
			_tagTimeline = timelines.FirstOrDefault(t => t.Schema.Type.Name == "ManicTime/Tags");

			// Every combination in every cached list is parsed, and entries that fail to parse
			// (null) are dropped; the rest both feed the combo box and decide which tags count as
			// approved.
			var approvedTags = _tagCombinationListCache.TagCombinationLists
				.SelectMany(l => l.TagCombinations)
				.Select(c => c.Tags)
				.Select(ApprovedTag.Parse)
				.Where(t => t != null)
				.ToArray();

			_approvedTagsContainer = ApprovedTagsContainer.Build(approvedTags, false);

			if (_tagTimeline != null)
			{
				// Each report row becomes a view model whose colour derives from its first tag and
				// whose billable flag comes from its labels; rows with unapproved tags are dropped
				// and the rest sorted by Order, highest first.
				_allowedRecentTags = _recentTagsReport
					.GetAsync(new GetRecentTagsQuery(new[] { _tagTimeline.PublishKey }), CancellationToken.None).Result
					.Select(r => new RecentTagViewModel(
						r.Tags,
						r.Notes,
						r.ChangeSequence,
						RandomColorGenerator.GetRandomColor(r.Tags[0]),
						TagLabels.IsBillable(r.TagCombination)))
					.Where(t => _approvedTagsContainer.IsApproved(t.Tags))
					.OrderByDescending(t => t.Order)
					.ToArray();

				var flowLayout = new NSCollectionViewFlowLayout();
				// Items span the right-hand panel minus 40 points, matching the 20-point left and
				// right section insets; rows are 50 points tall with 2 points between them.
				flowLayout.ItemSize = new CGSize(ViewRightPart.Frame.Width - 40, 50.0);
				flowLayout.SectionInset = new NSEdgeInsets(10, 20, 10, 20);
				flowLayout.MinimumInteritemSpacing = 0;
				flowLayout.MinimumLineSpacing = 2;
				cvRecentTags.CollectionViewLayout = flowLayout;

				cvRecentTags.DataSource = new RecentTagsDataSource(_allowedRecentTags);
				cvRecentTags.Delegate = new TagWithNoteCollectionViewDelegate();
			}

			// The combo box is filled even without a tags timeline, so the user can still type
			// tags, though OK then refuses to save.
			cbTags.DataSource = new ComboBoxTagDataSource(approvedTags.Select(t => TagUtil.GetDisplayKey(t.Tags)).ToArray());
		}

		private void CloseWindow()
		{
			Window.Close();
		}

		private void OnSuspend(SuspendAwayNotificationUntil until)
		{
			// Waits for the suspension to be stored before closing; if the call throws, the window
			// is not closed.
			_suspendAwayNotificationService.SuspendAwayNotificationAsync(until, CancellationToken.None).Wait();
			CloseWindow();
		}
		#endregion

		#region Outlets
		[Outlet]
		private NSButton cbBillable { get; set; }

		[Outlet]
		private NSComboBox cbTags { get; set; }

		[Outlet]
		private NSCollectionView cvRecentTags { get; set; }

		[Outlet]
		private NSTextField lblDuration { get; set; }

		[Outlet]
		private NSTextField lblFromTo { get; set; }

		[Outlet]
		private NSPopUpButton SuspendBtn { get; set; }

		[Outlet]
		private NSTextView txtNotes { get; set; }

		[Outlet]
		private NSView viewLeftPart { get; set; }

		[Outlet]
		private NSView ViewRightPart { get; set; }
		#endregion

		#region Actions
		[Action("OnCancelClick:")]
		private void OnCancelClick(NSObject sender)
		{
			CloseWindow();
		}

		[Action("OnHelpClick:")]
		private void OnHelpClick(NSObject sender)
		{
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://support.example/knowledgebase/articles/686376-away-window"));
		}

		[Action("OnOkClick:")]
		private void OnOkClick(NSObject sender)
		{
			// Checks run in order: some tag entered, combination approved, tags timeline present;
			// each failure shows a message and leaves the window open.
			var tags = StringExtension.CleanTagString(cbTags.StringValue);
			if (string.IsNullOrWhiteSpace(tags))
			{
				WindowHelper.ShowMessageBox("Error", "You must enter at least one tag.");
				return;
			}

			if (!_approvedTagsContainer.IsApproved(TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tags)))
			{
				WindowHelper.ShowMessageBox("Tags not allowed", "Based on server settings, this tag combination is not allowed.");
				return;
			}

			if (_tagTimeline == null)
			{
				WindowHelper.ShowMessageBox("Error", "There is no tags timeline to save the tags to.");
				return;
			}

			// The report is fetched and discarded; the save below only starts once that call has
			// completed.
			_ = _activityReportDatabase.GetReportAsync(_tagTimeline.PublishKey, CancellationToken.None).Result;

			// With billable ticked, the billable label is joined after a comma, so tags "Work,
			// Mail" are saved as "Work, Mail," followed by the label. The save is awaited
			// synchronously before the window closes.
			_tagService.SaveAsync(
				_tagTimeline,
				new[]
				{
					new TagActivityToSave(
						null,
						cbBillable.State == NSCellStateValue.On ? string.Join(",", tags, TagLabels.Billable) : tags,
						txtNotes.Value,
						ActivityTimeInterval.CreateValidOrNull(_start, _end))
				},
				TagMode.Replace,
				null,
				CancellationToken.None).Wait();

			CloseWindow();

			// The sync starts on the thread pool after the window has closed; nothing here waits
			// for it or observes its result.
			Task.Run(() => _serverSyncService.SyncNowAsync(default));
		}

		/// <summary>
		/// Each suspend menu item maps to one suspension length and shares OnSuspend's
		/// store-then-close path.
		/// </summary>
		[Action("OnSuspendAwayForever:")]
		private void OnSuspendAwayForever(NSObject sender)
		{
			OnSuspend(SuspendAwayNotificationUntil.Forever);
		}

		[Action("OnSuspendAwayUntilMonday:")]
		private void OnSuspendAwayUntilMonday(NSObject sender)
		{
			OnSuspend(SuspendAwayNotificationUntil.Monday);
		}

		[Action("OnSuspendAwayUntilTomorrow:")]
		private void OnSuspendAwayUntilTomorrow(NSObject sender)
		{
			OnSuspend(SuspendAwayNotificationUntil.Tomorrow);
		}
		#endregion

		private void ReleaseDesignerOutlets()
		{
			if (SuspendBtn != null)
			{
				SuspendBtn.Dispose();
				SuspendBtn = null;
			}

			if (cbBillable != null)
			{
				cbBillable.Dispose();
				cbBillable = null;
			}

			if (cbTags != null)
			{
				cbTags.Dispose();
				cbTags = null;
			}

			if (cvRecentTags != null)
			{
				cvRecentTags.Dispose();
				cvRecentTags = null;
			}

			if (lblDuration != null)
			{
				lblDuration.Dispose();
				lblDuration = null;
			}

			if (lblFromTo != null)
			{
				lblFromTo.Dispose();
				lblFromTo = null;
			}

			if (txtNotes != null)
			{
				txtNotes.Dispose();
				txtNotes = null;
			}

			if (viewLeftPart != null)
			{
				viewLeftPart.Dispose();
				viewLeftPart = null;
			}

			if (ViewRightPart != null)
			{
				ViewRightPart.Dispose();
				ViewRightPart = null;
			}
		}
	}
}
