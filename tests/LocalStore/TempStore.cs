using ManicTime.Client;
using ManicTime.Client.Tracker;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Tests.LocalStore
{
    /// <summary>The local store of a data folder (a new one, or the app's), with the four timelines of a first start.</summary>
    internal sealed class TempStore
    {
        public TempStore(string dataDir = null)
        {
            Settings = new GlobalAppSettings();
            Settings.SetClientDefaults();
            Settings.Defaults = Settings.Defaults.Update("paths.dataDir", dataDir ?? Directory.CreateTempSubdirectory("store").FullName);
            Store = new Oblatix.ManicTime.Shared.LocalStore(Settings);
            Timelines = new TimelineService(Store);
            if (dataDir != null)
                return;
            Store.Create();
            new InitializeTrackerTimelinesStartupService(Timelines).StartAsync(default).Wait();
        }

        public GlobalAppSettings Settings { get; }

        public Oblatix.ManicTime.Shared.LocalStore Store { get; }

        public TimelineService Timelines { get; }

        public Timeline Timeline(ChangeLogSchema schema) => Timelines.GetTimelinesAsync(default).Result.Single(t => t.Schema == schema);

        /// <summary>The timeline's activities of the last and next day, in start order, with the name of their group (list).</summary>
        public List<(ActivityReportActivity Activity, string Group)> Activities(ChangeLogSchema schema)
        {
            var key = Timeline(schema).PublishKey;
            var database = new ActivityReportDatabase(Store);
            var activities = database.GetActivitiesAsync([key], DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), default).Result[key];
            var groups = database.GetGroupsAsync(key, activities.Where(a => a.GroupId != null).Select(a => a.GroupId.Value).ToArray(), default).Result;
            var groupLists = database.GetGroupListsAsync(key, activities.Where(a => a.GroupListId != null).Select(a => a.GroupListId.Value).ToArray(), default).Result;
            return activities.Select(a => (a, groups.FirstOrDefault(g => g.GroupId == a.GroupId)?.Name ?? groupLists.FirstOrDefault(l => l.GroupListId == a.GroupListId)?.Name)).ToList();
        }

        /// <summary>(name, group) of the timeline's activities, once the condition holds (the app writes them as it goes).</summary>
        public List<(string Name, string Group)> WaitFor(ChangeLogSchema schema, Func<List<(string Name, string Group)>, bool> condition)
        {
            for (var attempt = 0; ; attempt++)
            {
                var activities = Activities(schema).Select(a => (a.Activity.Name, a.Group)).ToList();
                if (condition(activities) || attempt == 100)
                    return activities;
                Thread.Sleep(200);
            }
        }
    }
}
