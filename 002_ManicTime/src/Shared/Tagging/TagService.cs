using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Shared.Tagging
{
    public enum TagMode
    {
        /// <summary>The new activities replace the parts of existing ones that they overlap.</summary>
        Replace
    }

    public class TagActivityToSave
    {
        /// <summary>A null id saves a new activity.</summary>
        public TagActivityToSave(int? activityId, string tags, string notes, ActivityTimeInterval interval)
        {
            ActivityId = activityId;
            Tags = tags;
            Notes = notes;
            Interval = interval;
        }

        public int? ActivityId { get; }

        /// <summary>The comma-separated tag combination.</summary>
        public string Tags { get; }

        public string Notes { get; }

        public ActivityTimeInterval Interval { get; }
    }

    public class TagService
    {
        public Task SaveAsync(Timeline timeline, TagActivityToSave[] activities, TagMode mode, IProgress<int> progress, CancellationToken cancellationToken)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
