using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    public enum UpdateOptions
    {
        None,
        /// <summary>Sets a key that no layer knows yet; without it such an update throws.</summary>
        CreateIfMissing
    }

    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string path);

        /// <summary>The value at the path (a JSON token), or null when it is not set.</summary>
        object Get(string path);

        /// <summary>False when a read-only source (deployment file, server) sets the key.</summary>
        bool CanUpdate(string path);
    }

    public interface IGlobalAppSettingsUpdater : IDisposable
    {
        void Update(string path, object value, UpdateOptions options = UpdateOptions.None);

        void Delete(string path);

        Task CommitAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Defaults, then the user's settings (a JSON file in the data folder), then the read-only sources in the
    /// order they were added. A later source wins, unless an earlier one forbids it: "_override": "forbid" for
    /// the whole source, "_&lt;key&gt;AllowOverride": "forbid" beside one key.
    /// </summary>
    public class GlobalAppSettings
    {
        public const string UserSettingsFileName = "UserSettings.json";

        /// <summary>
        /// Guards the sources list, the cached user settings and their path, and the snapshot.
        /// Updaters use the separate semaphore, since it is held across awaits.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly List<IDynamicSettingsSource> _readOnlySources = new List<IDynamicSettingsSource>();
        private readonly SemaphoreSlim _updaterLock = new SemaphoreSlim(1, 1);
        private DynamicSettings _defaults = new DynamicSettings();
        private DynamicSettings _user;
        private string _userFilePath;
        private Snapshot _snapshot;

        public DynamicSettings Defaults
        {
            get => _defaults;
            set
            {
                lock (_syncRoot)
                {
                    // Null means no defaults. Dropping the snapshot makes the next GetSnapshot
                    // rebuild it.
                    _defaults = value ?? new DynamicSettings();
                    _snapshot = null;
                }
            }
        }

        public void AddReadOnlySource(IDynamicSettingsSource source)
        {
            lock (_syncRoot)
            {
                _readOnlySources.Add(source);
                _snapshot = null;
            }
            // Any change a source publishes drops the cached snapshot; the merge runs again on the
            // next GetSnapshot.
            source.Subscribe(_ => { lock (_syncRoot) _snapshot = null; });
        }

        /// <summary>An immutable snapshot. Without the cache the user's file is read again.</summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope? scope = null, bool useCache = true)
        {
            lock (_syncRoot)
            {
                // Both caches are dropped, so LoadUser reads the file again.
                if (!useCache)
                {
                    _user = null;
                    _snapshot = null;
                }
                return _snapshot ??= Build(LoadUser());
            }
        }

        /// <summary>One updater at a time; disposing it without a commit discards its changes.</summary>
        public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
        {
            // Held until the updater is disposed; an updater that is never disposed blocks every
            // later call. A cancelled wait returns no updater and holds nothing.
            await _updaterLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            DynamicSettings user;
            lock (_syncRoot)
                user = LoadUser();
            return new Updater(this, user);
        }

        private DynamicSettings LoadUser()
        {
            // The data folder comes from defaults and read-only sources only, built with empty
            // user settings, so a "paths.dataDir" in the user file never moves that file. Unset
            // means the current directory.
            var path = Path.Combine(Build(new DynamicSettings()).DataDir() ?? ".", UserSettingsFileName);
            // The cache is reused only while the path is unchanged; when a source changes the data
            // folder, the next call reads from the new one.
            if (_user != null && path == _userFilePath)
                return _user;

            _userFilePath = path;
            try
            {
                _user = new DynamicSettings(File.Exists(path) ? File.ReadAllText(path) : string.Empty);
            }
            catch (Exception ex)
            {
                // An unreadable file counts as empty, and a later commit overwrites it with only
                // what the updater holds.
                ApplicationLog.WriteError($"User settings {path} could not be read: {ex.Message}");
                _user = new DynamicSettings();
            }
            return _user;
        }

        private Snapshot Build(DynamicSettings user)
        {
            var merged = (JObject)_defaults.Root.DeepClone();
            // Nothing is locked against the user, so user values always beat defaults.
            Merge(merged, user.Root, _ => false);

            var locked = new List<string>();
            var readOnly = new List<string>();
            foreach (var source in _readOnlySources)
            {
                foreach (var scoped in source.Settings)
                {
                    var root = scoped.Settings.Root;
                    // Locks are copied before this source adds its own, so a source that forbids
                    // overrides still applies its own values; only later sources are blocked.
                    var lockedBefore = locked.ToArray();
                    // If source A has "_override": "forbid" and "tracking.x": 1, a later source
                    // setting "tracking.x": 2 still leaves 1.
                    Merge(merged, root, path => lockedBefore.Any(l => IsSameOrBelow(path, l)));
                    var leaves = DynamicSettings.LeafPaths(root).ToList();
                    // Every leaf a source mentions is read-only, even one it could not apply
                    // because of a lock.
                    readOnly.AddRange(leaves);
                    // "_override" is only read at a source's top level.
                    if ((string)root["_override"] == "forbid")
                        locked.AddRange(leaves);
                    // "_awayAllowOverride": "forbid" inside "tracking" locks "tracking.away",
                    // whether or not this source sets it.
                    locked.AddRange(ForbiddenKeys(root, ""));
                }
            }
            // Merge copies rule keys like any other, from defaults and the user file too; they are
            // stripped only here, after every source, so no snapshot shows one.
            RemoveRules(merged);
            return new Snapshot(DynamicSettings.FromRoot(merged), readOnly);
        }

        private static void Merge(JObject target, JObject source, Func<string, bool> isLocked, string prefix = "")
        {
            foreach (var property in source.Properties())
            {
                var path = prefix + property.Name;
                if (property.Value is JObject child)
                {
                    if (target[property.Name] is not JObject targetChild)
                    {
                        // A locked path with no object to merge into is skipped together with
                        // everything below it.
                        if (isLocked(path))
                            continue;
                        targetChild = new JObject();
                        target[property.Name] = targetChild;
                    }
                    Merge(targetChild, child, isLocked, path + ".");
                }
                else if (!isLocked(path))
                    target[property.Name] = property.Value.DeepClone();
            }
        }

        private static IEnumerable<string> ForbiddenKeys(JObject obj, string prefix)
        {
            foreach (var property in obj.Properties())
            {
                if (property.Value is JObject child)
                {
                    foreach (var key in ForbiddenKeys(child, prefix + property.Name + "."))
                        yield return key;
                }
                else if (property.Name.StartsWith("_", StringComparison.Ordinal)
                         && property.Name.EndsWith("AllowOverride", StringComparison.Ordinal)
                         && (string)property.Value == "forbid")
                {
                    // "_awayAllowOverride" gives "away".
                    yield return prefix + property.Name.Substring(1, property.Name.Length - 1 - "AllowOverride".Length);
                }
            }
        }

        private static void RemoveRules(JObject obj)
        {
            foreach (var property in obj.Properties().ToList())
            {
                if (property.Name.StartsWith("_", StringComparison.Ordinal))
                    property.Remove();
                else if (property.Value is JObject child)
                    RemoveRules(child);
            }
        }

        private static bool IsSameOrBelow(string path, string ancestor)
            => path == ancestor || path.StartsWith(ancestor + ".", StringComparison.Ordinal);

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly DynamicSettings _settings;
            private readonly IReadOnlyList<string> _readOnlyPaths;

            public Snapshot(DynamicSettings settings, IReadOnlyList<string> readOnlyPaths)
            {
                _settings = settings;
                _readOnlyPaths = readOnlyPaths;
            }

            public T Get<T>(string path)
            {
                var token = _settings.Get(path);
                // A missing key and a JSON null both give default(T).
                if (token == null || token.Type == JTokenType.Null)
                    return default;
                return token.ToObject<T>(DynamicSettings.Serializer);
            }

            public object Get(string path)
            {
                var token = _settings.Get(path);
                return token == null || token.Type == JTokenType.Null ? null : token;
            }

            public bool Contains(string path) => _settings.Contains(path);

            public bool CanUpdate(string path)
                => !_readOnlyPaths.Any(p => IsSameOrBelow(p, path) || IsSameOrBelow(path, p));
        }

        private sealed class Updater : IGlobalAppSettingsUpdater
        {
            private readonly GlobalAppSettings _owner;
            private DynamicSettings _user;
            private bool _disposed;

            public Updater(GlobalAppSettings owner, DynamicSettings user)
            {
                _owner = owner;
                _user = user;
            }

            public void Update(string path, object value, UpdateOptions options = UpdateOptions.None)
            {
                // A key is known when the user file or the merged settings, defaults included,
                // have it. Read-only keys are not refused here. The cast holds because GetSnapshot
                // only ever returns Snapshot.
                if (options != UpdateOptions.CreateIfMissing && !_user.Contains(path) && !((Snapshot)_owner.GetSnapshot()).Contains(path))
                    throw new InvalidOperationException($"Unknown setting '{path}'.");
                _user = _user.Update(path, value);
            }

            /// <summary>
            /// A missing path is not an error.
            /// </summary>
            public void Delete(string path) => _user = _user.Delete(path);

            public async Task CommitAsync(CancellationToken cancellationToken = default)
            {
                string path;
                lock (_owner._syncRoot)
                {
                    // The path is looked up again, so a commit after the data folder changed goes
                    // to the new location.
                    _owner.LoadUser();
                    path = _owner._userFilePath;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Writing a temporary file and then moving it over the target means an interrupted
                // write leaves the old file whole.
                var temp = path + ".tmp";
                await File.WriteAllTextAsync(temp, _user.ToJson(), cancellationToken).ConfigureAwait(false);
                File.Move(temp, path, true);
                lock (_owner._syncRoot)
                {
                    // The committed copy becomes the cache, so the next snapshot doesn't reread
                    // the file.
                    _owner._user = _user;
                    _owner._snapshot = null;
                }
            }

            public void Dispose()
            {
                // A second Dispose must not release again; that would free the lock while another
                // updater holds it.
                if (_disposed)
                    return;
                _disposed = true;
                _owner._updaterLock.Release();
            }
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>The data folder: "paths.dataDir".</summary>
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("paths.dataDir");
    }
}
