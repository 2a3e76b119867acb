using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Synchronization;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;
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

    /// <summary>
    /// The tag combination lists the server approves, kept in the data folder between runs; with no server there are none.
    /// </summary>
    public class TagCombinationListCache
    {
        private readonly GlobalAppSettings _appSettings;

        public TagCombinationListCache(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// Empty, never null, until Load or Update replaces it.
        /// </summary>
        public IEnumerable<TagCombinationList> TagCombinationLists { get; private set; } = Array.Empty<TagCombinationList>();

        /// <summary>
        /// Read from the current snapshot on every use, so a changed data folder moves the file
        /// too.
        /// </summary>
        private string FilePath => Path.Combine(_appSettings.GetSnapshot().DataDir(), "TagCombinationLists.json");

        public void Load()
        {
            // With no server the saved file is ignored and the lists stay empty. A file that
            // doesn't parse throws from Load, and so from the startup service.
            if (_appSettings.GetSnapshot().GetServer() != null && File.Exists(FilePath))
                TagCombinationLists = JsonConvert.DeserializeObject<TagCombinationList[]>(File.ReadAllText(FilePath));
        }

        public void Update(TagCombinationList[] tagCombinationLists)
        {
            // Memory is set before the file is written; if writing throws, the new lists are still
            // the ones in use.
            TagCombinationLists = tagCombinationLists;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(tagCombinationLists));
        }
    }

    public class TagCombinationListCacheStartupService : IStartupService
    {
        private readonly TagCombinationListCache _cache;

        public TagCombinationListCacheStartupService(TagCombinationListCache cache)
        {
            _cache = cache;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _cache.Load();
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
