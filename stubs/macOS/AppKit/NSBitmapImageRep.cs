// Stand-in for AppKit's screen and bitmap image classes of the macOS bindings. The stand-in has one screen of
// 1440 x 900 points. A bitmap of a (blank) CGImage is written as a real baseline JPEG of its size: every 8 x 8
// block a flat mid grey, so each block is only a zero DC difference and an end of block.
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSScreen : NSObject
    {
        private NSScreen(CGRect frame) => Frame = frame;

        public static NSScreen MainScreen { get; } = new(new CGRect(0, 0, 1440, 900));

        public CGRect Frame { get; }
    }

    public enum NSBitmapImageFileType : ulong
    {
        Jpeg = 3,
    }

    public class NSBitmapImageRep : NSObject
    {
        private readonly CGImage _image;

        public NSBitmapImageRep(CGImage cgImage) => _image = cgImage;

        public static NSString CompressionFactor { get; } = new("NSImageCompressionFactor");

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
        {
            if (storageType != NSBitmapImageFileType.Jpeg)
                throw new NotSupportedException($"The stand-in writes JPEG only, not {storageType}.");
            var jpeg = new List<byte> { 0xFF, 0xD8 };
            // Quantization table 0: all ones (a flat image has no coefficient to quantize).
            Segment(jpeg, 0xDB, new byte[] { 0 }.Concat(Enumerable.Repeat((byte)1, 64)));
            // Frame: 8-bit samples, height, width, one component (id 1, no subsampling, table 0).
            Segment(jpeg, 0xC0, new byte[] { 8, (byte)(_image.Height >> 8), (byte)_image.Height, (byte)(_image.Width >> 8), (byte)_image.Width, 1, 1, 0x11, 0 });
            // Huffman tables DC 0 and AC 0, one 1-bit code each: DC difference category 0, end of block.
            var oneCode = new byte[16];
            oneCode[0] = 1;
            Segment(jpeg, 0xC4, new byte[] { 0x00 }.Concat(oneCode).Append((byte)0).Append((byte)0x10).Concat(oneCode).Append((byte)0));
            Segment(jpeg, 0xDA, new byte[] { 1, 1, 0x00, 0, 63, 0 });
            var blocks = (long)((_image.Width + 7) / 8) * ((_image.Height + 7) / 8);
            var bits = blocks * 2;
            jpeg.AddRange(new byte[bits / 8]);
            if (bits % 8 != 0)
                jpeg.Add((byte)(0xFF >> (int)(bits % 8)));
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return new NSData(jpeg.ToArray());
        }

        private static void Segment(List<byte> jpeg, byte marker, IEnumerable<byte> content)
        {
            var bytes = content.ToArray();
            jpeg.AddRange(new byte[] { 0xFF, marker, (byte)((bytes.Length + 2) >> 8), (byte)(bytes.Length + 2) });
            jpeg.AddRange(bytes);
        }
    }
}
