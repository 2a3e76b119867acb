// Stand-in for AppKit's enums, delegates and small value classes of the macOS bindings (colours, fonts,
// images, text attributes): they hold what is set; nothing is drawn.
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Off = 0,
        On = 1,
    }

    public enum NSButtonType : ulong
    {
        Switch = 3,
        Radio = 4,
    }

    public enum NSBezelStyle : ulong
    {
        RegularSquare = 2,
    }

    public enum NSTextAlignment : ulong
    {
        Right = 2,
    }

    public enum NSUnderlineStyle : long
    {
        Single = 1,
    }

    public enum NSLigatureType : long
    {
        Default = 1,
    }

    public enum NSTextLayoutOrientation : long
    {
        Horizontal = 0,
    }

    public enum NSSpellingState : long
    {
        None = 0,
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1 << 1,
        RightMouseDown = 1 << 3,
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        CommandKeyMask = 1 << 20,
    }

    public enum NSWindowLevel : long
    {
        Floating = 3,
    }

    public enum NSAlertStyle : ulong
    {
        Informational = 1,
    }

    public enum NSModalResponse : long
    {
        Cancel = 0,
        OK = 1,
    }

    public enum NSRectEdge : ulong
    {
        MinYEdge = 1,
    }

    public enum NSApplicationTerminateReply : ulong
    {
        Cancel = 0,
        Now = 1,
    }

    public enum NSStackViewGravity : long
    {
        Top = 1,
        Leading = 1,
        Center = 2,
    }

    public enum NSUserInterfaceLayoutOrientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        WidthSizable = 2,
        HeightSizable = 16,
    }

    public enum NSProgressIndicatorStyle : ulong
    {
        Spinning = 1,
    }

    public delegate void GlobalEventHandler(NSEvent theEvent);

    public delegate NSEvent LocalEventHandler(NSEvent theEvent);

    public delegate bool NSObjectPredicate(NSObject sender);

    public delegate void NSSavePanelComplete(nint result);

    public struct NSEdgeInsets
    {
        public NSEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;
    }

    public class NSColor : NSObject
    {
        private NSColor(string name, double red, double green, double blue)
        {
            Name = name;
            CGColor = new CGColor((nfloat)red, (nfloat)green, (nfloat)blue, 1);
        }

        public static NSColor Red { get; } = new("red", 1, 0, 0);
        public static NSColor Green { get; } = new("green", 0, 1, 0);
        public static NSColor Orange { get; } = new("orange", 1, 0.5, 0);
        public static NSColor White { get; } = new("white", 1, 1, 1);
        public static NSColor LightGray { get; } = new("light gray", 2 / 3.0, 2 / 3.0, 2 / 3.0);
        public static NSColor Gray { get; } = new("gray", 0.5, 0.5, 0.5);
        public static NSColor DarkGray { get; } = new("dark gray", 1 / 3.0, 1 / 3.0, 1 / 3.0);
        /// <summary>
        /// ControlText is fixed black in this stub, whereas AppKit's control text colour is a
        /// dynamic system colour that follows the appearance.
        /// </summary>
        public static NSColor ControlText { get; } = new("text color", 0, 0, 0);

        internal string Name { get; }

        public CGColor CGColor { get; }
    }

    public class NSFont : NSObject
    {
        private NSFont(nfloat size) => Size = size;

        internal nfloat Size { get; }

        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new(fontSize);
    }

    /// <summary>Holds its file name only: missing art is a blank placeholder.</summary>
    public class NSImage : NSObject
    {
        public NSImage(string fileName) => FileName = fileName;

        internal string FileName { get; }

        public bool Template { get; set; }
    }

    public static class NSStringAttributeKey
    {
        public static NSString ForegroundColor { get; } = new("NSColor");
        public static NSString ParagraphStyle { get; } = new("NSParagraphStyle");
        public static NSString UnderlineStyle { get; } = new("NSUnderline");
    }

    public class NSParagraphStyle : NSObject
    {
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
        public NSTextAlignment Alignment { get; set; }
    }

    public class NSShadow : NSObject
    {
    }

    public class NSTextAttachment : NSObject
    {
    }

    public class NSCursor : NSObject
    {
    }

    public class NSGlyphInfo : NSObject
    {
    }

    public class NSTextAlternatives : NSObject
    {
    }

    public class NSLayoutConstraint : NSObject
    {
        internal NSLayoutConstraint()
        {
        }

        public bool Active { get; set; }
    }

    /// <summary>Views are not laid out: constraints are only held.</summary>
    public class NSLayoutAnchor<AnchorType> : NSObject
    {
        internal NSLayoutAnchor()
        {
        }

        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor) => new();
    }

    public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
    {
        internal NSLayoutXAxisAnchor()
        {
        }
    }
}
