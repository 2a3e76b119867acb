// Stand-in for CoreGraphics' screen capture of the macOS bindings: the screen holds nothing that is drawn, so a
// capture is a blank image of the captured part of the stand-in's one screen (NSScreen.MainScreen).
using AppKit;

namespace CoreGraphics
{
    [Flags]
    public enum CGWindowListOption : uint
    {
        OnScreenOnly = 1,
    }

    [Flags]
    public enum CGWindowImageOption : uint
    {
        Default = 0,
    }

    public class CGImage : IDisposable
    {
        private CGImage(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; }

        internal int Height { get; }

        /// <summary>The part of the screen within the bounds (CGRect.Infinite: all of it); null when none is.</summary>
        public static CGImage ScreenImage(int windownumber, CGRect bounds, CGWindowListOption windowOption, CGWindowImageOption imageOption)
        {
            var screen = NSScreen.MainScreen.Frame;
            var width = Math.Min((double)(bounds.X + bounds.Width), (double)screen.Width) - Math.Max((double)bounds.X, 0);
            var height = Math.Min((double)(bounds.Y + bounds.Height), (double)screen.Height) - Math.Max((double)bounds.Y, 0);
            return width < 1 || height < 1 ? null : new CGImage((int)width, (int)height);
        }

        public void Dispose()
        {
        }
    }
}
