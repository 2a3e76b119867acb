using System;
using System.IO;

namespace Oblatix.ManicTime.Shared
{
    public static class Paths
    {
        /// <summary>The folder of the program's own assemblies (inside a bundle: Contents/MacOS).</summary>
        public static string ApplicationDir => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
    }
}
