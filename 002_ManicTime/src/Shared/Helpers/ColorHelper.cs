namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        /// <summary>Splits a packed 0xAARRGGBB colour into its channels.</summary>
        public static void GetArgbValues(int argb, out byte a, out byte r, out byte g, out byte b)
        {
            a = (byte)(argb >> 24);
            r = (byte)(argb >> 16);
            g = (byte)(argb >> 8);
            b = (byte)argb;
        }
    }

    public static class RandomColorGenerator
    {
        /// <summary>
        /// An opaque mid-tone colour that depends only on the tag (any casing), so a tag keeps its colour
        /// from one run to the next.
        /// </summary>
        public static int GetRandomColor(string tag)
        {
            // FNV-1a: string.GetHashCode differs between runs.
            var hash = 2166136261;
            foreach (var c in (tag ?? string.Empty).ToLowerInvariant())
                hash = (hash ^ c) * 16777619;

            var r = 64 + (hash & 0x7F);
            var g = 64 + ((hash >> 8) & 0x7F);
            var b = 64 + ((hash >> 16) & 0x7F);
            return unchecked((int)(0xFF000000 | (r << 16) | (g << 8) | b));
        }
    }
}
