using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Accesibility
{
    /// <summary>
    /// Reads the document and the title of the application's focused window through the Accessibility API.
    /// Without accessibility access (or without a document) there is no answer.
    /// </summary>
    public class DocumentRetreiver : IDocumentRetreiver
    {
        public static DocumentRetreiver Instance { get; } = new DocumentRetreiver();

        private const string ApplicationServices = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
        private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const uint KCFStringEncodingUTF8 = 0x08000100;

        [DllImport(ApplicationServices)]
        private static extern nint AXUIElementCreateApplication(int pid);

        [DllImport(ApplicationServices)]
        private static extern int AXUIElementCopyAttributeValue(nint element, nint attribute, out nint value);

        [DllImport(CoreFoundation)]
        private static extern nint CFStringCreateWithCString(nint allocator, [MarshalAs(UnmanagedType.LPUTF8Str)] string text, uint encoding);

        [DllImport(CoreFoundation)]
        private static extern long CFStringGetLength(nint text);

        [DllImport(CoreFoundation)]
        private static extern bool CFStringGetCString(nint text, byte[] buffer, long bufferSize, uint encoding);

        [DllImport(CoreFoundation)]
        private static extern void CFRelease(nint value);

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            var app = AXUIElementCreateApplication(application.ProcessId);
            if (app == 0)
                return null;
            try
            {
                var window = CopyAttribute(app, "AXFocusedWindow");
                if (window == 0)
                    return null;
                try
                {
                    var document = CopyString(window, "AXDocument");
                    if (string.IsNullOrEmpty(document))
                        return null;
                    var title = CopyString(window, "AXTitle");
                    return Uri.TryCreate(document, UriKind.Absolute, out var uri) && !uri.IsFile
                        ? new DocumentInfo { DocumentType = "ManicTime/WebSites", DocumentGroupName = uri.Host, DocumentName = uri.ToString(), Title = title }
                        : FileDocument(uri?.LocalPath ?? document, title);
                }
                finally
                {
                    CFRelease(window);
                }
            }
            finally
            {
                CFRelease(app);
            }
        }

        private static DocumentInfo FileDocument(string path, string title)
        {
            var fileName = Path.GetFileName(path);
            return new DocumentInfo
            {
                DocumentType = "ManicTime/Files",
                DocumentGroupName = string.IsNullOrEmpty(fileName) ? title : fileName,
                DocumentName = path,
                Title = title
            };
        }

        private static nint CopyAttribute(nint element, string attribute)
        {
            var name = CFStringCreateWithCString(0, attribute, KCFStringEncodingUTF8);
            try
            {
                return AXUIElementCopyAttributeValue(element, name, out var value) == 0 ? value : 0;
            }
            finally
            {
                CFRelease(name);
            }
        }

        private static string CopyString(nint element, string attribute)
        {
            var value = CopyAttribute(element, attribute);
            if (value == 0)
                return null;
            try
            {
                var buffer = new byte[CFStringGetLength(value) * 4 + 1];
                return CFStringGetCString(value, buffer, buffer.Length, KCFStringEncodingUTF8)
                    ? Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0))
                    : null;
            }
            finally
            {
                CFRelease(value);
            }
        }
    }
}
