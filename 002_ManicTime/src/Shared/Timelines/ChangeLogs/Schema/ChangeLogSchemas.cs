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

        /// <summary>The display name of a known schema name (any casing), else null.</summary>
        public static string GetDisplayName(string schemaName)
            => new[] { Tag, Application, Document, ComputerUsage }
                .FirstOrDefault(s => string.Equals(s.Type.Name, schemaName, StringComparison.OrdinalIgnoreCase))?.Type.DisplayName;

        private static ChangeLogSchema Create(string name, string displayName)
            => new ChangeLogSchema(new ChangeLogSchemaType(name, displayName));
    }
}
