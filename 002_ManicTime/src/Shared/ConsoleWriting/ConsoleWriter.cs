using System;
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
    public enum ConsoleLineEnding
    {
        Default,
        None
    }

    public enum ConsoleWriterEntryType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IConsoleWriterOutput
    {
        void Write(string entry, ConsoleWriterEntryType entryType, ConsoleLineEnding lineEnding);
    }

    /// <summary>Where the program's console output goes; nothing is written until an output is set.</summary>
    public static class ConsoleWriter
    {
        /// <summary>
        /// While this is null, Write drops every message; setting it later does not bring back the
        /// earlier ones.
        /// </summary>
        public static IConsoleWriterOutput Output { get; set; }

        public static void Error(string message) => Write(message, ConsoleWriterEntryType.Error);

        public static void Write(string message, ConsoleWriterEntryType entryType, ConsoleLineEnding lineEnding = ConsoleLineEnding.Default)
            => Output?.Write(message, entryType, lineEnding);
    }

    public class MemoryConsoleWriterEntry
    {
        public MemoryConsoleWriterEntry(string entry, ConsoleWriterEntryType entryType, ConsoleLineEnding lineEnding)
        {
            Entry = entry;
            EntryType = entryType;
            LineEnding = lineEnding;
        }

        public string Entry { get; }

        public ConsoleWriterEntryType EntryType { get; }

        public ConsoleLineEnding LineEnding { get; }
    }

    /// <summary>Keeps every entry, so that a console window can replay them.</summary>
    public class MemoryConsoleWriterOutput : IConsoleWriterOutput
    {
        private readonly List<MemoryConsoleWriterEntry> _entries = new List<MemoryConsoleWriterEntry>();

        public IEnumerable<MemoryConsoleWriterEntry> Entries
        {
            get
            {
                // A copy taken under the lock, so a caller can enumerate it while other threads
                // keep writing.
                lock (_entries)
                    return _entries.ToArray();
            }
        }

        public void Write(string entry, ConsoleWriterEntryType entryType, ConsoleLineEnding lineEnding)
        {
            // The same lock as Entries, so writes from several threads never corrupt the list or a
            // copy being taken.
            lock (_entries)
                _entries.Add(new MemoryConsoleWriterEntry(entry, entryType, lineEnding));
        }
    }
}
