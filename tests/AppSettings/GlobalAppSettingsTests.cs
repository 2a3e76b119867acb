using System;
using System.IO;
using System.Threading.Tasks;
using ManicTime.Mac.AppSettings;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Tests.AppSettings
{
    public class GlobalAppSettingsTests : IDisposable
    {
        private readonly string _dataDir = Directory.CreateTempSubdirectory("settings").FullName;

        public void Dispose() => Directory.Delete(_dataDir, true);

        private GlobalAppSettings Create(params string[] readOnlyJson)
        {
            var settings = new GlobalAppSettings();
            // Both keys default to 1. The user settings file goes to the temp folder, which
            // Dispose deletes.
            settings.Defaults = new DynamicSettings().Update("paths.dataDir", _dataDir).Update("a.x", 1).Update("a.y", 1);
            foreach (var json in readOnlyJson)
                settings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings(json)));
            return settings;
        }

        [Fact]
        public async Task UserSettingsOverrideDefaultsAndLaterSourcesOverrideEarlierOnes()
        {
            // Layers: defaults 1, user 5, then sources 2 and 3. a.y reads 3 because the last
            // read-only source wins, even over the user. a.x, set by no source, keeps the user's
            // 5.
            var settings = Create("{\"a\":{\"y\":2}}", "{\"a\":{\"y\":3}}");
            using (var updater = await settings.GetUpdaterAsync())
            {
                updater.Update("a.x", 5);
                updater.Update("a.y", 5);
                await updater.CommitAsync();
            }

            var snapshot = settings.GetSnapshot();
            Assert.Equal(5, snapshot.Get<int>("a.x"));
            Assert.Equal(3, snapshot.Get<int>("a.y"));
            Assert.True(snapshot.CanUpdate("a.x"));
            // A key set by a read-only source cannot be updated, nor can a parent that holds such
            // a key.
            Assert.False(snapshot.CanUpdate("a.y"));
            Assert.False(snapshot.CanUpdate("a"));
        }

        [Fact]
        public void ForbidKeepsAnEarlierSourceValue()
        {
            // "_override":"forbid" protects every value of this source: a.y stays 2, while a.x,
            // which it does not set, takes 3.
            var wholeSource = Create("{\"_override\":\"forbid\",\"a\":{\"y\":2}}", "{\"a\":{\"x\":3,\"y\":3}}").GetSnapshot();
            Assert.Equal(2, wholeSource.Get<int>("a.y"));
            Assert.Equal(3, wholeSource.Get<int>("a.x"));

            // The per-key marker protects only a.y. a.x of the same source still becomes 3, and
            // the marker itself cannot be read.
            var oneKey = Create("{\"a\":{\"_yAllowOverride\":\"forbid\",\"y\":2,\"x\":2}}", "{\"a\":{\"x\":3,\"y\":3}}").GetSnapshot();
            Assert.Equal(2, oneKey.Get<int>("a.y"));
            Assert.Equal(3, oneKey.Get<int>("a.x"));
            Assert.Null(oneKey.Get("a._yAllowOverride"));

            // The app's runtime source keeps the settings it starts with, forbids overriding them, and updates build on them.
            var withRuntime = Create();
            var runtime = new RuntimeSettingsSource(new DynamicSettings().Update("a.y", 4));
            withRuntime.AddReadOnlySource(runtime);
            withRuntime.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings("{\"a\":{\"y\":5}}")));
            // Updated after a later source was added, yet a.y stays 4 over that source's 5.
            runtime.Update("a.x", 6);
            Assert.Equal((4, 6), (withRuntime.GetSnapshot().Get<int>("a.y"), withRuntime.GetSnapshot().Get<int>("a.x")));
        }

        [Fact]
        public async Task CommitPersistsDeleteRestoresTheDefaultAndDisposingDiscards()
        {
            using (var updater = await Create().GetUpdaterAsync())
            {
                updater.Update("a.x", 7);
                // A key missing from the defaults needs CreateIfMissing; without it, "c" throws.
                updater.Update("b", "new", UpdateOptions.CreateIfMissing);
                Assert.Throws<InvalidOperationException>(() => updater.Update("c", true));
                await updater.CommitAsync();
            }
            Assert.True(File.Exists(Path.Combine(_dataDir, GlobalAppSettings.UserSettingsFileName)));

            var reopened = Create();
            Assert.Equal(7, reopened.GetSnapshot().Get<int>("a.x"));
            Assert.Equal("new", reopened.GetSnapshot().Get<string>("b"));

            using (var updater = await reopened.GetUpdaterAsync())
            {
                updater.Delete("a.x");
                await updater.CommitAsync();
            }
            // Disposing without CommitAsync discards the change, so a.y keeps its default of 1.
            using (var updater = await reopened.GetUpdaterAsync())
                updater.Update("a.y", 9);

            // A fresh instance reads the file: the deleted user value falls back to the default of
            // 1.
            Assert.Equal(1, Create().GetSnapshot().Get<int>("a.x"));
            Assert.Equal(1, reopened.GetSnapshot().Get<int>("a.y"));
        }
    }
}
