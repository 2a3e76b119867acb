// Stand-in for Foundation's value classes of the macOS bindings (strings, numbers, dates, URLs, ranges,
// attributed strings, the main bundle): plain managed values with the members the project calls.
using System.Globalization;
using System.Reflection;
using CoreGraphics;

namespace Foundation
{
    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string str) => _value = str ?? "";

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is NSString s && s._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public class NSNumber : NSObject
    {
        private readonly object _value;

        internal NSNumber(bool value) => _value = value;

        internal NSNumber(long value) => _value = value;

        internal NSNumber(double value) => _value = value;

        internal object Value => _value;

        public static NSNumber FromInt32(int value) => new((long)value);

        /// <summary>As the description of an NSNumber: booleans read "1" and "0".</summary>
        public override string ToString() => _value switch
        {
            bool b => b ? "1" : "0",
            double d => d.ToString(CultureInfo.InvariantCulture),
            _ => Convert.ToString(_value, CultureInfo.InvariantCulture),
        };

        public override bool Equals(object obj) => obj is NSNumber n && Equals(n._value, _value);

        public override int GetHashCode() => _value.GetHashCode();
    }

    public class NSDate : NSObject
    {
        private static readonly DateTimeOffset ReferenceDate = new(2001, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private NSDate(double seconds) => SecondsSinceReferenceDate = seconds;

        /// <summary>Seconds since 2001-01-01 00:00 UTC.</summary>
        public double SecondsSinceReferenceDate { get; }

        internal DateTimeOffset Value => ReferenceDate.AddSeconds(SecondsSinceReferenceDate);

        public static NSDate FromTimeIntervalSinceReferenceDate(double secs) => new(secs);

        internal static NSDate From(DateTimeOffset time) => new((time - ReferenceDate).TotalSeconds);
    }

    public class NSUrl : NSObject
    {
        private readonly string _url;

        public NSUrl(string urlString) => _url = urlString;

        public static NSUrl FromString(string s) => new(s);

        public override string ToString() => _url;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) => Url = url;

        public NSUrl Url { get; }
    }

    public class NSError : NSObject
    {
        private readonly string _description;

        internal NSError(string description) => _description = description;

        public override string ToString() => _description;
    }

    public class NSNotification : NSObject
    {
        internal NSNotification()
        {
        }
    }

    /// <summary>Objects are plain managed objects here, so a pool has nothing to release.</summary>
    public class NSAutoreleasePool : NSObject
    {
    }

    /// <summary>Text attributes are dropped (nothing is drawn), so a range is only passed along.</summary>
    public struct NSRange
    {
        public NSRange(nint location, nint length)
        {
        }
    }

    public class NSIndexPath : NSObject
    {
        internal NSIndexPath(nint item) => Item = item;

        public nint Item { get; }
    }

    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1,
        UsesFontLeading = 2,
    }

    public class NSAttributedString : NSObject
    {
        internal string Value { get; set; }

        /// <summary>What the attributes show the user (a colour, underlined), as the window server prints it.</summary>
        internal string Style { get; set; }

        internal NSAttributedString(string str) => Value = str ?? "";

        public NSAttributedString(string str, AppKit.NSFont font, AppKit.NSColor foregroundColor, AppKit.NSColor backgroundColor,
            AppKit.NSColor strokeColor, AppKit.NSColor underlineColor, AppKit.NSColor strikethroughColor,
            AppKit.NSUnderlineStyle underlineStyle, AppKit.NSUnderlineStyle strikethroughStyle, AppKit.NSParagraphStyle paragraphStyle,
            float strokeWidth, AppKit.NSShadow shadow, NSUrl link, bool superscript, AppKit.NSTextAttachment attachment,
            AppKit.NSLigatureType ligature, float baselineOffset, float kerningAdjustment, float obliqueness, float expansion,
            AppKit.NSCursor cursor, string toolTip, int characterShape, AppKit.NSGlyphInfo glyphInfo, NSArray writingDirection,
            bool markedClauseSegment, AppKit.NSTextLayoutOrientation verticalGlyphForm, AppKit.NSTextAlternatives textAlternatives,
            AppKit.NSSpellingState spellingState) : this(str)
        {
            FontSize = font?.Size ?? 12;
        }

        private nfloat FontSize { get; } = 12;

        public nint Length => Value.Length;

        /// <summary>No text is laid out: a width of 0.6 em a character, one line high.</summary>
        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options) =>
            new(0, 0, Math.Min(Value.Length * FontSize * 0.6, size.Width), Math.Min(FontSize * 1.2, size.Height));

        public override string ToString() => Value;
    }

    /// <summary>Nothing is drawn: a text colour and underlining are kept as a style the window server prints.</summary>
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            var style = value switch
            {
                AppKit.NSColor color when attributeName.Equals(AppKit.NSStringAttributeKey.ForegroundColor) => color.Name,
                _ when attributeName.Equals(AppKit.NSStringAttributeKey.UnderlineStyle) => "underlined",
                _ => null,
            };
            if (style != null)
                Style = Style == null ? style : Style + ", " + style;
        }

        public void Append(NSAttributedString attrString) => Value += attrString.Value;
    }

    public class NSBundle : NSObject
    {
        private static NSBundle _mainBundle;
        private readonly string _path;

        private NSBundle(string path) => _path = path;

        /// <summary>
        /// The .app folder above the entry assembly (its Contents/MacOS folder); without one, the base
        /// directory itself.
        /// </summary>
        public static NSBundle MainBundle => _mainBundle ??= new NSBundle(FindBundlePath());

        internal string ResourcePath => Path.Combine(_path, "Contents", "Resources");

        /// <summary>Contents/MacOS/&lt;entry assembly name&gt;: the base directory holds the entry assembly.</summary>
        public string ExecutablePath => Path.Combine(AppContext.BaseDirectory, Assembly.GetEntryAssembly()?.GetName().Name ?? "");

        public string PathForResource(string name, string ofType)
        {
            var path = Path.Combine(ResourcePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
            return File.Exists(path) ? path : null;
        }

        private static string FindBundlePath()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (dir.Name.EndsWith(".app"))
                    return dir.FullName;
            }

            return AppContext.BaseDirectory;
        }
    }
}
