// Stand-in for AppKit's windows, window and view controllers, popovers, alerts and save panels of the
// macOS bindings. Controllers load their nib on first access to Window/View; what opens and closes is
// printed by the text window server. Alerts, save panels and sheets wait for their answer in a nested loop.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSWindow : NSResponder
    {
        private NSView _contentView;
        private bool _closing;

        internal NSWindow()
        {
        }

        protected NSWindow(NativeHandle handle)
        {
        }

        public NSWindow(NSCoder coder)
        {
        }

        public event EventHandler WillClose;

        /// <summary>What the window server calls it: window, popover, alert, sheet, save panel.</summary>
        internal string Kind { get; set; } = "window";

        internal bool IsOnScreen { get; set; }

        internal NSWindowController Controller { get; set; }

        public string Title { get; set; } = "";

        public NSWindowLevel Level { get; set; }

        public bool ReleasedWhenClosed { get; set; } = true;

        public NSObjectPredicate WindowShouldClose { get; set; }

        public bool IsMiniaturized { get; private set; }

        public NSView ContentView
        {
            get => _contentView ??= new NSView { HostWindow = this };
            set
            {
                if (_contentView != null)
                    _contentView.HostWindow = null;
                _contentView = value;
                if (value == null)
                    return;
                value.RemoveFromSuperview();
                value.HostWindow = this;
            }
        }

        public void MakeKeyAndOrderFront(NSObject sender) => OrderFrontRegardless();

        public void OrderFrontRegardless()
        {
            IsMiniaturized = false;
            WindowServer.Show(this);
        }

        public void OrderOut(NSObject sender) => WindowServer.Hide(this);

        /// <summary>
        /// Center does nothing here, unlike AppKit, which moves the window to the middle of the
        /// screen.
        /// </summary>
        public void Center()
        {
        }

        public void Close()
        {
            if (_closing)
                return;
            _closing = true;
            try
            {
                WillClose?.Invoke(this, EventArgs.Empty);
                OrderOut(this);
            }
            finally
            {
                _closing = false;
            }
        }

        public void PerformClose(NSObject sender)
        {
            if (WindowShouldClose?.Invoke(sender) ?? true)
                Close();
        }

        public void Miniaturize(NSObject sender)
        {
            IsMiniaturized = true;
            WindowServer.Print($"== minimized {Kind} \"{Title}\"");
        }

        public void Deminiaturize(NSObject sender)
        {
            IsMiniaturized = false;
            WindowServer.Print($"== restored {Kind} \"{Title}\"");
        }

        public void SetContentSize(CGSize size) => ContentView.Frame = new CGRect(0, 0, size.Width, size.Height);
    }

    public class NSWindowController : NSResponder
    {
        private readonly string _windowNibName;
        private NSWindow _window;
        private bool _loaded;

        protected NSWindowController(NativeHandle handle)
        {
        }

        public NSWindowController(NSCoder coder)
        {
        }

        public NSWindowController(string windowNibName) => _windowNibName = windowNibName;

        /// <summary>Loads the nib on first access, then calls WindowDidLoad.</summary>
        public NSWindow Window
        {
            get
            {
                if (_window == null && _windowNibName != null && !_loaded)
                {
                    _loaded = true;
                    NibLoader.Load(_windowNibName, this);
                    WindowDidLoad();
                }

                return _window;
            }
            set
            {
                _window = value;
                if (value != null)
                    value.Controller = this;
            }
        }

        public bool IsWindowLoaded => _window != null;

        public virtual void WindowDidLoad()
        {
        }

        public void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);

        public virtual void Close() => _window?.Close();
    }

    public class NSViewController : NSResponder
    {
        private NSView _view;
        private bool _loaded;
        private bool _willAppear;
        private bool _didAppear;

        protected NSViewController(NativeHandle handle)
        {
        }

        public NSViewController(NSCoder coder)
        {
        }

        /// <summary>
        /// The bundle is ignored, so the nib is looked up by name alone.
        /// </summary>
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) => NibName = nibNameOrNull;

        internal string NibName { get; set; }

        /// <summary>Loads the nib on first access.</summary>
        public NSView View
        {
            get
            {
                if (_view == null && NibName != null && !_loaded)
                {
                    _loaded = true;
                    NibLoader.Load(NibName, this);
                }

                return _view;
            }
            set
            {
                _view = value;
                if (value != null)
                    value.Controller = this;
            }
        }

        public virtual void ViewWillAppear()
        {
        }

        public virtual void ViewDidAppear()
        {
        }

        public virtual void ViewWillDisappear()
        {
        }

        internal void WillAppear()
        {
            if (_willAppear)
                return;
            _willAppear = true;
            ViewWillAppear();
        }

        internal void DidAppear()
        {
            if (!_willAppear || _didAppear)
                return;
            _didAppear = true;
            ViewDidAppear();
        }

        internal void WillDisappear()
        {
            if (!_willAppear)
                return;
            _willAppear = _didAppear = false;
            ViewWillDisappear();
        }
    }

    public class NSCollectionViewItem : NSViewController
    {
        protected NSCollectionViewItem(NativeHandle handle) : base(handle)
        {
        }

        public NSCollectionViewItem(NSCoder coder) : base(coder)
        {
        }

        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull)
        {
        }
    }

    public class NSPopover : NSResponder
    {
        private readonly NSWindow _window = new() { Kind = "popover" };

        public NSViewController ContentViewController { get; set; }

        /// <summary>
        /// The rectangle, view and edge are ignored, so the popover is shown as a plain window
        /// rather than placed beside the view.
        /// </summary>
        public void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            var view = ContentViewController.View;
            _window.Title = view.GetType().Name;
            _window.ContentView = view;
            _window.MakeKeyAndOrderFront(this);
        }

        public void PerformClose(NSObject sender) => _window.PerformClose(sender);
    }

    public class NSAlert : NSObject
    {
        private readonly List<NSButton> _buttons = new();

        public string MessageText { get; set; } = "";

        public string InformativeText { get; set; } = "";

        public NSAlertStyle AlertStyle { get; set; }

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            _buttons.Add(button);
            return button;
        }

        /// <summary>1000 for the first button, 1001 for the second...; 0 when the application ends first.</summary>
        public nint RunModal() => Run("alert");

        /// <summary>
        /// The caller waits here until a button is chosen, unlike AppKit, where the sheet call
        /// returns at once and the handler runs later.
        /// </summary>
        public void BeginSheetForResponse(NSWindow window, Action<nint> onEnded) => onEnded(Run($"sheet on \"{window?.Title}\":"));

        private nint Run(string kind)
        {
            nint response = 0;
            MainLoop.Invoke(() =>
            {
                if (_buttons.Count == 0)
                    AddButton("OK");
                var window = new NSWindow { Kind = kind, Title = MessageText };
                window.ContentView.AddSubview(new NSTextField { StringValue = InformativeText, Editable = false });
                for (var i = 0; i < _buttons.Count; i++)
                {
                    var index = i;
                    _buttons[i].Activated += (_, _) => response = 1000 + index;
                    window.ContentView.AddSubview(_buttons[i]);
                }

                window.MakeKeyAndOrderFront(this);
                MainLoop.RunNested(() => response != 0);
                window.Close();
            });
            return response;
        }
    }

    public class NSSavePanel : NSWindow
    {
        private nint? _result;

        public NSSavePanel() => Kind = "save panel";

        public string NameFieldStringValue { get; set; } = "";

        public string Filename { get; private set; }

        /// <summary>Waits for `save &lt;path&gt;` (NSModalResponse.OK) or `cancel`, then calls back.</summary>
        public void BeginSheet(NSWindow window, NSSavePanelComplete onComplete)
        {
            // The caller waits here until the panel is answered, unlike AppKit, where BeginSheet
            // returns at once and the handler runs later.
            nint result = 0;
            MainLoop.Invoke(() =>
            {
                _result = null;
                MakeKeyAndOrderFront(this);
                MainLoop.RunNested(() => _result != null);
                Close();
                result = _result ?? (nint)(long)NSModalResponse.Cancel;
            });
            onComplete(result);
        }

        internal void Answer(string filename)
        {
            Filename = filename;
            _result = (nint)(long)(filename != null ? NSModalResponse.OK : NSModalResponse.Cancel);
        }
    }
}
