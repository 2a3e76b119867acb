using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Servers;

namespace ManicTime.Client.Synchronization
{
    /// <summary>Where a timeline's data is homed.</summary>
    public enum TimelineHome
    {
        Device,
        Server
    }

    public class SettingsServerTimeline
    {
        public SettingsServerTimeline(string schemaName, TimelineHome home)
        {
            SchemaName = schemaName;
            Home = home;
        }

        public string SchemaName { get; }

        public TimelineHome Home { get; }
    }

    /// <summary>The server this client synchronizes with, as the settings hold it ("server"). Set… methods return changed copies.</summary>
    public class SettingsServer
    {
        public SettingsServer(Guid id, string url, ServerCredentials credentials, IEnumerable<SettingsServerTimeline> timelines, bool publishScreenshots)
        {
            Id = id;
            Url = url;
            Credentials = credentials;
            Timelines = timelines?.ToArray() ?? Array.Empty<SettingsServerTimeline>();
            PublishScreenshots = publishScreenshots;
        }

        public Guid Id { get; }

        public string Url { get; }

        /// <summary>Written with its type, so that each kind of credentials reads back as itself.</summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public ServerCredentials Credentials { get; }

        public IReadOnlyList<SettingsServerTimeline> Timelines { get; }

        public bool PublishScreenshots { get; }

        /// <summary>Replaces the whole list.</summary>
        public SettingsServer SetTimelines(params SettingsServerTimeline[] timelines)
            => new SettingsServer(Id, Url, Credentials, timelines, PublishScreenshots);

        public SettingsServer SetPublishScreenshots(bool publishScreenshots)
            => new SettingsServer(Id, Url, Credentials, Timelines, publishScreenshots);
    }

    public static class SettingsServerExtensions
    {
        private const string ServerKey = "server";

        /// <summary>Null when no server is configured.</summary>
        public static SettingsServer GetServer(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<SettingsServer>(ServerKey);

        public static void SetServer(this IGlobalAppSettingsUpdater updater, SettingsServer server)
            => updater.Update(ServerKey, server, UpdateOptions.CreateIfMissing);
    }
}
