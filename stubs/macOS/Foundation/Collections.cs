// Stand-in for Foundation's collections, data, XML property lists and AppleScript of the macOS bindings.
// Property lists are real XML plists (dict, array, string, true/false, integer, real). AppleScript runs a script
// of the form `return {...}` whose items are string literals and booleans, and prints a `tell application` script
// as sent to that application.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Foundation
{
    public class NSArray : NSObject
    {
        internal NSArray(IEnumerable<NSObject> items) => Items = items.ToList();

        internal List<NSObject> Items { get; }

        public static NSArray FromNSObjects(params NSObject[] items) => new(items);
    }

    public class NSDictionary : NSObject
    {
        internal readonly Dictionary<NSObject, NSObject> Entries = new();

        public nuint Count => (nuint)Entries.Count;

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var dictionary = new NSDictionary();
            dictionary.Entries[key] = obj;
            return dictionary;
        }

        public bool TryGetValue(NSObject key, out NSObject value) => Entries.TryGetValue(key, out value);
    }

    public class NSMutableDictionary : NSDictionary
    {
        public void SetValueForKey(NSObject value, NSString key) => Entries[key] = value;

        /// <summary>Reads an XML property list whose root is a dictionary; null when it cannot.</summary>
        public static NSMutableDictionary FromFile(string path)
        {
            try
            {
                // Only XML property lists are read here, while Foundation also reads binary ones.
                return PropertyList.Read(XDocument.Load(path).Root?.Elements().FirstOrDefault()) as NSMutableDictionary;
            }
            catch (Exception e) when (e is IOException or XmlException or UnauthorizedAccessException or FormatException)
            {
                return null;
            }
        }
    }

    public class NSData : NSObject
    {
        private readonly byte[] _bytes;

        internal NSData(byte[] bytes) => _bytes = bytes;

        /// <summary>
        /// The auxiliaryFile flag is ignored and the bytes go straight to the file, whereas
        /// Foundation writes a temporary file and renames it when the flag is true.
        /// </summary>
        public bool Save(string file, bool auxiliaryFile, out NSError error)
        {
            try
            {
                File.WriteAllBytes(file, _bytes);
                error = null;
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                error = new NSError(e.Message);
                return false;
            }
        }
    }

    public enum NSPropertyListFormat : ulong
    {
        Xml = 100,
    }

    public static class NSPropertyListSerialization
    {
        public static NSData DataWithPropertyList(NSObject plist, NSPropertyListFormat format, out NSError error)
        {
            try
            {
                var document = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                    new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                    new XElement("plist", new XAttribute("version", "1.0"), PropertyList.Write(plist)));
                using var stream = new MemoryStream();
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "\t" }))
                    document.Save(writer);
                error = null;
                return new NSData(stream.ToArray());
            }
            catch (ArgumentException e)
            {
                error = new NSError(e.Message);
                return null;
            }
        }
    }

    internal static class PropertyList
    {
        internal static XElement Write(NSObject value) => value switch
        {
            NSDictionary d => new XElement("dict", d.Entries.OrderBy(e => e.Key.ToString(), StringComparer.Ordinal)
                .SelectMany(e => new[] { new XElement("key", e.Key.ToString()), Write(e.Value) })),
            NSArray a => new XElement("array", a.Items.Select(Write)),
            NSString s => new XElement("string", s.ToString()),
            NSNumber { Value: bool b } => new XElement(b ? "true" : "false"),
            NSNumber { Value: double } n => new XElement("real", n.ToString()),
            NSNumber n => new XElement("integer", n.ToString()),
            _ => throw new ArgumentException($"{value?.GetType().Name ?? "null"} is not a property list object"),
        };

        internal static NSObject Read(XElement element)
        {
            switch (element?.Name.LocalName)
            {
                case "dict":
                    var dictionary = new NSMutableDictionary();
                    foreach (var key in element.Elements("key"))
                        dictionary.Entries[new NSString(key.Value)] = Read(key.ElementsAfterSelf().FirstOrDefault());
                    return dictionary;
                case "array": return new NSArray(element.Elements().Select(Read));
                case "true": return new NSNumber(true);
                case "false": return new NSNumber(false);
                case "integer": return new NSNumber(long.Parse(element.Value, CultureInfo.InvariantCulture));
                case "real": return new NSNumber(double.Parse(element.Value, CultureInfo.InvariantCulture));
                case null: return null;
                // Any other element, such as date or data, becomes a string of its text here,
                // unlike Foundation, which gives NSDate or NSData.
                default: return new NSString(element.Value);
            }
        }
    }

    public class NSAppleScript : NSObject
    {
        private static readonly Regex ReturnList = new(@"^\s*return\s*\{(?<items>.*)\}\s*$", RegexOptions.Singleline);
        private static readonly Regex Item = new(@"\G\s*(?:""(?<text>(?:[^""\\]|\\.)*)""|(?<bool>true|false))\s*(?:,|$)", RegexOptions.IgnoreCase);
        private static readonly Regex TellApplication = new(@"^\s*tell\s+application\s+""(?<name>[^""]*)""(?<body>.*)\bend\s+tell\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private readonly string _source;

        public NSAppleScript(string source) => _source = source ?? "";

        /// <summary>
        /// A `tell application "…" … end tell` script is printed as sent to that application and answers an empty
        /// result; a `return {…}` list of strings and booleans answers that list; any other script is an error.
        /// </summary>
        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            errorInfo = null;
            if (TellApplication.Match(_source) is { Success: true } tell)
            {
                var commands = tell.Groups["body"].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                AppKit.WindowServer.Print($"[tell {tell.Groups["name"].Value}] {string.Join("; ", commands)}");
                return new NSAppleEventDescriptor(new List<NSAppleEventDescriptor>());
            }
            var match = ReturnList.Match(_source);
            var items = new List<NSAppleEventDescriptor>();
            var position = 0;
            var text = match.Groups["items"].Value;
            while (match.Success && position < text.Length && Item.Match(text, position) is { Success: true } item)
            {
                items.Add(item.Groups["bool"].Success
                    ? new NSAppleEventDescriptor(null, item.Groups["bool"].Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                    : new NSAppleEventDescriptor(Regex.Unescape(item.Groups["text"].Value), false));
                position = item.Index + item.Length;
            }

            if (match.Success && position >= text.Length && (items.Count > 0 || text.Trim().Length == 0))
                return new NSAppleEventDescriptor(items);
            errorInfo = NSDictionary.FromObjectAndKey(
                new NSString("The stand-in runs only `return {...}` lists of strings and booleans."),
                new NSString("NSAppleScriptErrorMessage"));
            return null;
        }
    }

    public class NSAppleEventDescriptor : NSObject
    {
        private readonly List<NSAppleEventDescriptor> _items;

        internal NSAppleEventDescriptor(string stringValue, bool booleanValue)
        {
            StringValue = stringValue ?? (booleanValue ? "true" : "false");
            BooleanValue = booleanValue || string.Equals(stringValue, "true", StringComparison.OrdinalIgnoreCase);
        }

        internal NSAppleEventDescriptor(List<NSAppleEventDescriptor> items) => _items = items;

        public string StringValue { get; }

        public bool BooleanValue { get; }

        /// <summary>1-based, as in AppleScript; null past the end.</summary>
        public NSAppleEventDescriptor DescriptorAtIndex(nint index) =>
            _items != null && index >= 1 && index <= _items.Count ? _items[(int)index - 1] : null;
    }
}
