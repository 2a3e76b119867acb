// Stand-in for CoreGraphics of the macOS bindings: geometry values and colours, nothing is drawn.
namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            X = (nfloat)x;
            Y = (nfloat)y;
            Width = (nfloat)width;
            Height = (nfloat)height;
        }

        /// <summary>As on macOS: the rectangle that holds every other one.</summary>
        public static CGRect Infinite { get; } = new(-8.98846567431158E+307, -8.98846567431158E+307, double.MaxValue, double.MaxValue);

        public nfloat X { get; }

        public nfloat Y { get; }

        public nfloat Width { get; }

        public nfloat Height { get; }
    }

    public struct CGSize
    {
        public CGSize(double width, double height)
        {
            Width = (nfloat)width;
            Height = (nfloat)height;
        }

        public nfloat Width { get; }

        public nfloat Height { get; }
    }

    public class CGColor
    {
        private readonly nfloat[] _components;

        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) => _components = new[] { red, green, blue, alpha };

        public CGColor(CGColor source, nfloat alpha) => _components = new[] { source._components[0], source._components[1], source._components[2], alpha };
    }
}
