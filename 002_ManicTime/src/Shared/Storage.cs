using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>The services of the local store.</summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One TimelineService serves both its own class and ITimelineService.
            builder.RegisterType<TimelineService>().AsSelf().As<ITimelineService>().SingleInstance();
            builder.RegisterType<ActivityReportDatabase>().As<IActivityReportDatabase>().SingleInstance();
        }
    }

    /// <summary>Prepares the local store of the provider named by DefaultProviderName.</summary>
    public class StorageConfigurationStartupService : IStartupService
    {
        private readonly LocalStore _localStore;

        public StorageConfigurationStartupService(LocalStore localStore)
        {
            _localStore = localStore;
        }

        /// <summary>
        /// Only shown in the log line; the store opened is always the SQLite file at Path.
        /// </summary>
        public static string DefaultProviderName { get; set; }

        /// <summary>Fails (and logs why) when the store can't be opened or created, e.g. in a folder that can't be written.</summary>
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Opening creates a missing file and every schema statement is IF NOT EXISTS, so
                // running this on each start leaves existing data as it is.
                _localStore.Create();
                ApplicationLog.WriteInfo($"Local store ({DefaultProviderName}): {_localStore.Path}");
                return Task.FromResult(StartupServiceStartResult.Success);
            }
            catch (Exception exception) when (exception is SqliteException or IOException or UnauthorizedAccessException)
            {
                ApplicationLog.WriteError($"The local store {_localStore.Path} could not be opened: {exception.Message}");
                return Task.FromResult(StartupServiceStartResult.Failure);
            }
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public static class StorageStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddStorageServices(this IStartupServiceRegistry registry)
            => registry.Add<StorageConfigurationStartupService>();
    }

    /// <summary>
    /// The local store: one SQLite file in the data folder with the timelines and their activities, groups
    /// (an application, a document group, a tag), group lists (a tag combination) and folders. Times are
    /// stored as UTC milliseconds. Every value goes into the SQL as a parameter ($p0, $p1, ...).
    /// </summary>
    public class LocalStore
    {
        public const string FileName = "ManicTimeData.db";

        /// <summary>
        /// WAL is kept in the file, so later connections use it too, and reads can go on while a
        /// write runs. Group and group list names are unique per timeline ignoring case, and NOCASE
        /// folds ASCII letters only.
        /// </summary>
        private const string Schema = @"
PRAGMA journal_mode = WAL;
CREATE TABLE IF NOT EXISTS Timeline (TimelineId INTEGER PRIMARY KEY, PublishKey TEXT NOT NULL UNIQUE, SchemaName TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS Folder (FolderId INTEGER PRIMARY KEY, TimelineId INTEGER NOT NULL, Name TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS ActivityGroup (GroupId INTEGER PRIMARY KEY, TimelineId INTEGER NOT NULL, Name TEXT NOT NULL COLLATE NOCASE,
    FolderId INTEGER, UNIQUE (TimelineId, Name));
CREATE TABLE IF NOT EXISTS GroupList (GroupListId INTEGER PRIMARY KEY, TimelineId INTEGER NOT NULL, Name TEXT NOT NULL COLLATE NOCASE,
    UNIQUE (TimelineId, Name));
CREATE TABLE IF NOT EXISTS GroupListGroup (GroupListId INTEGER NOT NULL, GroupId INTEGER NOT NULL, PRIMARY KEY (GroupListId, GroupId));
CREATE TABLE IF NOT EXISTS Activity (ActivityId INTEGER PRIMARY KEY, TimelineId INTEGER NOT NULL, Name TEXT, StartTime INTEGER NOT NULL,
    EndTime INTEGER NOT NULL, GroupId INTEGER, GroupListId INTEGER, Notes TEXT, ChangeSequence INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS ActivityByTime ON Activity (TimelineId, StartTime);";

        private readonly GlobalAppSettings _appSettings;

        public LocalStore(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// Read on each use, so a changed data folder applies from the next Open on.
        /// </summary>
        public string Path => System.IO.Path.Combine(_appSettings.GetSnapshot().DataDir(), FileName);

        /// <summary>Creates the file and its tables when they are missing.</summary>
        public void Create()
        {
            using var connection = Open();
            Execute(connection, Schema);
        }

        public SqliteConnection Open()
        {
            // The default mode is ReadWriteCreate, so a missing file is created, but its folder
            // must already exist.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path }.ToString());
            connection.Open();
            return connection;
        }

        public static int Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using var command = Command(connection, sql, values);
            return command.ExecuteNonQuery();
        }

        public static long? Scalar(SqliteConnection connection, string sql, params object[] values)
        {
            using var command = Command(connection, sql, values);
            var result = command.ExecuteScalar();
            // Both no row and a NULL value give null; integers come back as long.
            return result is null or DBNull ? null : Convert.ToInt64(result);
        }

        public static List<T> Query<T>(SqliteConnection connection, string sql, Func<SqliteDataReader, T> read, params object[] values)
        {
            using var command = Command(connection, sql, values);
            using var reader = command.ExecuteReader();
            var rows = new List<T>();
            while (reader.Read())
                rows.Add(read(reader));
            return rows;
        }

        /// <summary>"$p0, $p1, ..." for the values, to be used in an IN list.</summary>
        public static string InList(int first, int count) => string.Join(", ", Enumerable.Range(first, count).Select(i => "$p" + i));

        /// <summary>
        /// The offset drops out: 10:00+02:00 and 08:00Z store the same value. Anything below a
        /// millisecond is lost.
        /// </summary>
        public static long ToStoreTime(DateTimeOffset time) => time.ToUnixTimeMilliseconds();

        /// <summary>
        /// Comes back in the machine's local offset, not the one it was stored with.
        /// </summary>
        public static DateTimeOffset FromStoreTime(long value) => DateTimeOffset.FromUnixTimeMilliseconds(value).ToLocalTime();

        /// <summary>
        /// Null when no timeline has that key.
        /// </summary>
        public static long? GetTimelineId(SqliteConnection connection, string publishKey)
            => Scalar(connection, "SELECT TimelineId FROM Timeline WHERE PublishKey = $p0", publishKey);

        /// <summary>The timeline's group of that name (in any casing), added when it is missing.</summary>
        public static long GetOrAddGroup(SqliteConnection connection, long timelineId, string name)
            => Scalar(connection, "SELECT GroupId FROM ActivityGroup WHERE TimelineId = $p0 AND Name = $p1", timelineId, name)
               ?? Scalar(connection, "INSERT INTO ActivityGroup (TimelineId, Name) VALUES ($p0, $p1) RETURNING GroupId", timelineId, name).Value;

        /// <summary>The timeline's group list of that name, added with its groups when it is missing.</summary>
        public static long GetOrAddGroupList(SqliteConnection connection, long timelineId, string name, IEnumerable<long> groupIds)
        {
            // The name matches in any casing, as the column is NOCASE.
            var id = Scalar(connection, "SELECT GroupListId FROM GroupList WHERE TimelineId = $p0 AND Name = $p1", timelineId, name);
            if (id != null)
                return id.Value;
            // Groups are written only when the list is new; an existing list keeps its groups even
            // when groupIds differs.
            id = Scalar(connection, "INSERT INTO GroupList (TimelineId, Name) VALUES ($p0, $p1) RETURNING GroupListId", timelineId, name);
            foreach (var groupId in groupIds)
                Execute(connection, "INSERT OR IGNORE INTO GroupListGroup (GroupListId, GroupId) VALUES ($p0, $p1)", id, groupId);
            return id.Value;
        }

        /// <summary>Adds an activity; each one added gets the next change sequence, so the latest has the highest.</summary>
        public static long AddActivity(SqliteConnection connection, long timelineId, string name, DateTimeOffset start, DateTimeOffset end,
            long? groupId, long? groupListId, string notes)
            => Scalar(connection,
                "INSERT INTO Activity (TimelineId, Name, StartTime, EndTime, GroupId, GroupListId, Notes, ChangeSequence) " +
                "VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6, (SELECT IFNULL(MAX(ChangeSequence), 0) + 1 FROM Activity)) RETURNING ActivityId",
                timelineId, name, ToStoreTime(start), ToStoreTime(end), groupId, groupListId, notes).Value;

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            // The caller owns the command and disposes it.
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // Value i is bound as $pi, the name the SQL uses; null is sent as DBNull so it is
            // stored as NULL.
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }
}
