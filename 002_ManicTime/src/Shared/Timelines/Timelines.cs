using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Shared.Timelines
{
    public interface ITimelineService
    {
        /// <summary>All local timelines.</summary>
        Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken);
    }

    public class Timeline
    {
        public Timeline(string publishKey, ChangeLogSchema schema)
        {
            PublishKey = publishKey;
            Schema = schema;
        }

        /// <summary>The key that names the timeline in reports and on the server.</summary>
        public string PublishKey { get; }

        public ChangeLogSchema Schema { get; }
    }

    /// <summary>The timelines of the local store.</summary>
    public class TimelineService : ITimelineService
    {
        private readonly LocalStore _localStore;

        public TimelineService(LocalStore localStore)
        {
            _localStore = localStore;
        }

        public Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken)
        {
            using var connection = _localStore.Open();
            return Task.FromResult<IEnumerable<Timeline>>(LocalStore.Query(connection, "SELECT PublishKey, SchemaName FROM Timeline ORDER BY TimelineId",
                r => new Timeline(r.GetString(0), ChangeLogSchemas.Get(r.GetString(1)))));
        }

        /// <summary>Adds a timeline of the schema, with a new publish key.</summary>
        public Task<Timeline> AddTimelineAsync(ChangeLogSchema schema, CancellationToken cancellationToken)
        {
            var timeline = new Timeline(Guid.NewGuid().ToString("N"), schema);
            using var connection = _localStore.Open();
            LocalStore.Execute(connection, "INSERT INTO Timeline (PublishKey, SchemaName) VALUES ($p0, $p1)", timeline.PublishKey, schema.Type.Name);
            return Task.FromResult(timeline);
        }
    }
}
