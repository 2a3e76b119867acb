using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// An immutable tree of settings, addressed by dotted paths ("tracking.awayWhenInactiveFor").
    /// Keys starting with '_' are rules about the settings (for example "_override": "forbid"), not settings.
    /// </summary>
    public sealed class DynamicSettings
    {
        private readonly JObject _root;

        public DynamicSettings() : this(new JObject())
        {
        }

        /// <summary>
        /// Null or whitespace gives empty settings; invalid JSON, or a root that is not an object
        /// such as "[]", throws.
        /// </summary>
        public DynamicSettings(string json)
            : this(string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json))
        {
        }

        private DynamicSettings(JObject root)
        {
            _root = root;
        }

        public DynamicSettings Update(string path, object value)
        {
            // Every change deep-copies the whole tree, so an existing instance, and any snapshot
            // holding it, never changes.
            var copy = (JObject)_root.DeepClone();
            // Null is stored as an explicit JSON null rather than removing the key, so Contains
            // stays true; Delete is what removes a key.
            Set(copy, path, value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer));
            return new DynamicSettings(copy);
        }

        public DynamicSettings Delete(string path)
        {
            var copy = (JObject)_root.DeepClone();
            var parts = Split(path);
            // When the parent object is missing, nothing is removed and the unchanged copy is
            // still returned.
            if (Navigate(copy, parts.Take(parts.Length - 1)) is JObject parent)
                parent.Remove(parts[parts.Length - 1]);
            return new DynamicSettings(copy);
        }

        /// <summary>The value at the path, or null when it is not set.</summary>
        public JToken Get(string path) => Navigate(_root, Split(path));

        public bool Contains(string path) => Get(path) != null;

        public string ToJson() => _root.ToString(Formatting.Indented);

        internal static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        /// <summary>
        /// The tree itself, not a copy; whoever reads it must not change it. FromRoot likewise
        /// wraps a tree without copying it.
        /// </summary>
        internal JObject Root => _root;

        internal static DynamicSettings FromRoot(JObject root) => new DynamicSettings(root);

        /// <summary>Paths of every value that is not an object, rule keys left out.</summary>
        internal static IEnumerable<string> LeafPaths(JObject obj, string prefix = "")
        {
            foreach (var property in obj.Properties())
            {
                // A rule key is skipped together with everything below it.
                if (property.Name.StartsWith("_", StringComparison.Ordinal))
                    continue;
                var path = prefix + property.Name;
                // An empty object gives no path at all; an array counts as one leaf.
                if (property.Value is JObject child)
                {
                    foreach (var leaf in LeafPaths(child, path + "."))
                        yield return leaf;
                }
                else
                    yield return path;
            }
        }

        internal static void Set(JObject root, string path, JToken value)
        {
            var parts = Split(path);
            var current = root;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                // A value that is not an object on the way is replaced: setting "a.b" where "a" is
                // 5 turns "a" into {"b": ...}.
                if (current[part] is not JObject next)
                {
                    next = new JObject();
                    current[part] = next;
                }
                current = next;
            }
            current[parts[parts.Length - 1]] = value;
        }

        private static JToken Navigate(JToken token, IEnumerable<string> parts)
        {
            foreach (var part in parts)
            {
                // Passing through a value that is not an object ends the walk with null.
                token = (token as JObject)?[part];
                if (token == null)
                    return null;
            }
            return token;
        }

        private static string[] Split(string path) => path.Split('.');
    }
}
