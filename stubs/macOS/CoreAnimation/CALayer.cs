// Stand-in for CoreAnimation's CALayer of the macOS bindings: it holds what is set, nothing is drawn.
using CoreGraphics;

namespace CoreAnimation
{
    public class CALayer : Foundation.NSObject
    {
        public CGColor BackgroundColor { get; set; }

        public CGColor BorderColor { get; set; }

        public nfloat BorderWidth { get; set; }

        public nfloat CornerRadius { get; set; }
    }
}
