using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.TagCombinations
{
    /// <summary>One approved tag combination, comma-separated.</summary>
    public class TagCombination
    {
        public string Tags { get; set; }
    }

    public class TagCombinationList
    {
        public IEnumerable<TagCombination> TagCombinations { get; set; }
    }

    /// <summary>The tag combination lists the server approves; with no server there are none.</summary>
    public class TagCombinationListCache
    {
        public IEnumerable<TagCombinationList> TagCombinationLists { get; } = Array.Empty<TagCombinationList>();
    }

    public class TagCombinationListCacheStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(TagCombinationListCacheStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
