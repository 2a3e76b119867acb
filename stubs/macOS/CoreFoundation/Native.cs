// Stand-in side of the C library libmacosstub.so (CoreFoundation, CoreGraphics and ApplicationServices
// functions): the window server pushes its state into it through these setters.
using System.Runtime.InteropServices;

namespace CoreFoundation
{
    /// <summary>Pushes the window server's state into the C stand-in.</summary>
    internal static class Native
    {
        internal const string Library = "libmacosstub";

        [DllImport(Library, EntryPoint = "macosstub_set_frontmost")]
        private static extern void SetFrontmost(int pid, [MarshalAs(UnmanagedType.LPUTF8Str)] string title, [MarshalAs(UnmanagedType.LPUTF8Str)] string document);

        [DllImport(Library, EntryPoint = "macosstub_set_last_input")]
        private static extern void SetLastInput(double unixSeconds);

        [DllImport(Library, EntryPoint = "macosstub_set_idle_preventing")]
        private static extern void SetIdlePreventing(int pid, [MarshalAs(UnmanagedType.LPUTF8Str)] string process);

        internal static void Frontmost(int pid, string title, string document) =>
            Call(() => SetFrontmost(pid, title, document));

        internal static void LastInput(DateTimeOffset time) => Call(() => SetLastInput(time.ToUnixTimeMilliseconds() / 1000.0));

        /// <summary>The application that holds a power assertion preventing idle sleep; a pid below 0 for none.</summary>
        internal static void IdlePreventing(int pid, string process) => Call(() => SetIdlePreventing(pid, process));

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (DllNotFoundException)
            {
                // Without the C stand-in nothing reads this state.
            }
        }
    }
}
