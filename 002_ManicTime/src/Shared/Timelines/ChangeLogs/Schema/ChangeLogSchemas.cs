using System;
using System.Linq;

namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema
{
    /// <summary>A timeline type: its name (e.g. "ManicTime/Tags") and the name the user sees.</summary>
    public sealed record ChangeLogSchemaType(string Name, string DisplayName);

    public sealed record ChangeLogSchema(ChangeLogSchemaType Type);

    public static class ChangeLogSchemas
    {
        public static ChangeLogSchema Tag { get; } = Create("ManicTime/Tags", "Tags");

        public static ChangeLogSchema Application { get; } = Create("ManicTime/Applications", "Applications");

        public static ChangeLogSchema Document { get; } = Create("ManicTime/Documents", "Documents");

        public static ChangeLogSchema ComputerUsage { get; } = Create("ManicTime/ComputerUsage", "Computer usage");

        /// <summary>The schemas of the timelines created at first start.</summary>
        public static ChangeLogSchema[] All => new[] { Tag, Application, Document, ComputerUsage };

        /// <summary>The display name of a known schema name (any casing), else null.</summary>
        public static string GetDisplayName(string schemaName) => Find(schemaName)?.Type.DisplayName;

        /// <summary>The known schema of that name, or one named by it alone.</summary>
        public static ChangeLogSchema Get(string schemaName) => Find(schemaName) ?? Create(schemaName, schemaName);

        private static ChangeLogSchema Find(string schemaName)
            => All.FirstOrDefault(s => string.Equals(s.Type.Name, schemaName, StringComparison.OrdinalIgnoreCase));

        private static ChangeLogSchema Create(string name, string displayName)
            => new ChangeLogSchema(new ChangeLogSchemaType(name, displayName));
    }
}
