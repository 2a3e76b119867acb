// Stand-in for AppKit's application object, its delegate, the status bar and the workspace of the macOS
// bindings. NSApplication.Main runs the main loop with the text window server on standard input/output and
// returns after Terminate; NSWorkspace prints what it would open and knows the frontmost application.
using System.Diagnostics;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        private static NSApplication _sharedApplication;
        private bool _terminating;

        private NSApplication()
        {
        }

        public static NSApplication SharedApplication => _sharedApplication ??= new NSApplication();

        internal NSApplicationDelegate Delegate { get; private set; }

        public static void Init() => _ = SharedApplication;

        /// <summary>
        /// Makes the calling thread the main thread, creates the [Register("AppDelegate")] delegate, calls
        /// DidFinishLaunching and runs posted work and window-server input until Terminate; then returns.
        /// </summary>
        public static void Main(string[] args)
        {
            var app = SharedApplication;
            var previousContext = SynchronizationContext.Current;
            var loop = MainLoop.Install();
            try
            {
                app._terminating = false;
                WindowServer.Reset();
                var delegateType = Runtime.FindRegisteredType("AppDelegate");
                app.Delegate = delegateType == null ? null : (NSApplicationDelegate)Activator.CreateInstance(delegateType, true);
                loop.ReadInput(Console.In, WindowServer.Execute);
                loop.Post(_ => app.Delegate?.DidFinishLaunching(new NSNotification()), null);
                loop.Run(() => false);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        /// <summary>Asks the delegate; on Now the main loop ends.</summary>
        public void Terminate(NSObject sender) => MainLoop.Invoke(() =>
        {
            if (_terminating)
                return;
            _terminating = true;
            if ((Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now) == NSApplicationTerminateReply.Now)
                MainLoop.Stop();
            else
                _terminating = false;
        });

        public void ActivateIgnoringOtherApps(bool flag) => WindowServer.ActivateSelf();
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
    }

    public class NSStatusBar : NSObject
    {
        private NSStatusBar()
        {
        }

        public static NSStatusBar SystemStatusBar { get; } = new();

        public NSStatusItem CreateStatusItem(nfloat length)
        {
            var item = new NSStatusItem();
            WindowServer.StatusItems.Add(item);
            WindowServer.Print("== status item added (`status` clicks it)");
            return item;
        }
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem() => new NSWindow { Kind = "status bar" }.ContentView = Button;

        public NSImage Image { get; set; }

        public bool HighlightMode { get; set; }

        public NSStatusBarButton Button { get; } = new();
    }

    public class NSWorkspace : NSObject
    {
        private NSWorkspace()
        {
        }

        public static NSWorkspace SharedWorkspace { get; } = new();

        private NSRunningApplication _frontmostApplication;

        /// <summary>Set by the window server's `activate`; before that, this application.</summary>
        public NSRunningApplication FrontmostApplication
        {
            get => _frontmostApplication ?? NSRunningApplication.Current;
            internal set => _frontmostApplication = value;
        }

        public bool OpenUrl(NSUrl url) => Open(url?.ToString());

        public bool OpenFile(string fullPath, string appName) => Open(fullPath);

        private static bool Open(string target)
        {
            WindowServer.Print($"[open] {target}");
            return true;
        }
    }

    public class NSRunningApplication : NSObject
    {
        internal NSRunningApplication(int processIdentifier, string localizedName)
        {
            ProcessIdentifier = processIdentifier;
            LocalizedName = localizedName;
        }

        internal static NSRunningApplication Current =>
            new(Environment.ProcessId, Assembly.GetEntryAssembly()?.GetName().Name ?? Process.GetCurrentProcess().ProcessName);

        public int ProcessIdentifier { get; }

        public string LocalizedName { get; }
    }
}
