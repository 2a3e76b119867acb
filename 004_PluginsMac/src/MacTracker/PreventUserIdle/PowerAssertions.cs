using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Plugins.Mac.MacTracker.PreventUserIdle
{
    /// <summary>
    /// Whether an application holds a power assertion that keeps the Mac from going idle (as a video player does), as
    /// IOKit reports the assertions by process.
    /// </summary>
    public static class PowerAssertions
    {
        private const string IOKit = "/System/Library/Frameworks/IOKit.framework/IOKit";
        private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const uint KCFStringEncodingUTF8 = 0x08000100;
        private static readonly string[] PreventUserIdleTypes = { "PreventUserIdleSystemSleep", "PreventUserIdleDisplaySleep" };

        [DllImport(IOKit)]
        private static extern int IOPMCopyAssertionsByProcess(out nint assertionsByPid);

        [DllImport(CoreFoundation)]
        private static extern long CFDictionaryGetCount(nint dictionary);

        [DllImport(CoreFoundation)]
        private static extern void CFDictionaryGetKeysAndValues(nint dictionary, nint[] keys, nint[] values);

        [DllImport(CoreFoundation)]
        private static extern nint CFDictionaryGetValue(nint dictionary, nint key);

        [DllImport(CoreFoundation)]
        private static extern long CFArrayGetCount(nint array);

        [DllImport(CoreFoundation)]
        private static extern nint CFArrayGetValueAtIndex(nint array, long index);

        [DllImport(CoreFoundation)]
        private static extern nint CFStringCreateWithCString(nint allocator, [MarshalAs(UnmanagedType.LPUTF8Str)] string text, uint encoding);

        [DllImport(CoreFoundation)]
        private static extern long CFStringGetLength(nint text);

        [DllImport(CoreFoundation)]
        private static extern bool CFStringGetCString(nint text, byte[] buffer, long bufferSize, uint encoding);

        [DllImport(CoreFoundation)]
        private static extern void CFRelease(nint value);

        public static bool IsUserIdlePrevented()
        {
            if (IOPMCopyAssertionsByProcess(out var byProcess) != 0 || byProcess == 0)
                return false;
            var typeKey = CFStringCreateWithCString(0, "AssertType", KCFStringEncodingUTF8);
            try
            {
                var assertionLists = new nint[CFDictionaryGetCount(byProcess)];
                CFDictionaryGetKeysAndValues(byProcess, null, assertionLists);
                return assertionLists.Any(assertions => Enumerable.Range(0, (int)CFArrayGetCount(assertions))
                    .Any(i => PreventUserIdleTypes.Contains(ReadString(CFDictionaryGetValue(CFArrayGetValueAtIndex(assertions, i), typeKey)))));
            }
            finally
            {
                CFRelease(typeKey);
                CFRelease(byProcess);
            }
        }

        private static string ReadString(nint text)
        {
            if (text == 0)
                return null;
            var buffer = new byte[CFStringGetLength(text) * 4 + 1];
            return CFStringGetCString(text, buffer, buffer.Length, KCFStringEncodingUTF8)
                ? Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0))
                : null;
        }
    }
}
