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

    public class TimelineService : ITimelineService
    {
        public Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
