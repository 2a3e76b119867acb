using System;
using System.Globalization;
using System.IO;

namespace ManicTime.Client.Licensing
{
    /// <summary>
    /// The trial. Its start and the latest time it was seen running are recorded in a file of the user's
    /// Library, in no folder a setting chooses; its days left are counted from that start up to the later of now
    /// and that latest time, so neither a setting nor a clock set back gives days again.
    /// </summary>
    public class Trial
    {
        public const int Days = 30;

        /// <summary>With this many days left or fewer, the trial is about to expire.</summary>
        public const int ExpiringDays = 5;

        private readonly object _lock = new object();

        /// <summary>All its days while it has not started.</summary>
        public int DaysLeft
        {
            get
            {
                var record = Read();
                if (record == null)
                    return Days;
                var end = Max(DateTimeOffset.UtcNow, record.Value.LastSeen);
                return Math.Clamp(Days - (int)Math.Floor((end - record.Value.Start).TotalDays), 0, Days);
            }
        }

        public static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library", "Preferences", "ManicTime.trial");

        /// <summary>Records the start, unless the trial has started already.</summary>
        public void Begin()
        {
            lock (_lock)
            {
                if (!File.Exists(FilePath))
                    Write(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow);
            }
        }

        /// <summary>Records that the trial was seen running now.</summary>
        public void KeepCounted()
        {
            lock (_lock)
            {
                if (Read() is { } record)
                    Write(record.Start, Max(DateTimeOffset.UtcNow, record.LastSeen));
            }
        }

        private (DateTimeOffset Start, DateTimeOffset LastSeen)? Read()
        {
            if (!File.Exists(FilePath))
                return null;
            var lines = File.ReadAllLines(FilePath);
            // A record that can't be read is a trial that has ended.
            return lines.Length == 2 && TryParse(lines[0], out var start) && TryParse(lines[1], out var lastSeen)
                ? (start, lastSeen)
                : (DateTimeOffset.MinValue, DateTimeOffset.MinValue);
        }

        private void Write(DateTimeOffset start, DateTimeOffset lastSeen)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, new[] { start.ToString("o"), lastSeen.ToString("o") });
        }

        private static bool TryParse(string text, out DateTimeOffset value)
            => DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value);

        private static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;
    }
}
