// Stand-in for AppKit's responders, views and events of the macOS bindings. Views form a real tree and are
// not drawn; a view controller gets ViewWillAppear/ViewDidAppear/ViewWillDisappear when its view is shown in,
// or removed from, a window or popover on screen.
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        /// <summary>Not handled: the click goes on to the view underneath (see WindowServer.Click).</summary>
        public virtual void MouseDown(NSEvent theEvent) => theEvent.PassedOn = true;

        public virtual bool BecomeFirstResponder() => true;
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> _subviews = new();
        private CALayer _layer;

        public NSView()
        {
        }

        public NSView(CGRect frameRect) => Frame = frameRect;

        protected NSView(NativeHandle handle)
        {
        }

        /// <summary>
        /// The coder is ignored in this stub, so nothing is decoded; AppKit reads the view's state
        /// from it.
        /// </summary>
        public NSView(NSCoder coder)
        {
        }

        internal NSView Superview { get; private set; }

        /// <summary>Set on a window's content view.</summary>
        internal NSWindow HostWindow { get; set; }

        /// <summary>The view controller whose view this is.</summary>
        internal NSViewController Controller { get; set; }

        /// <summary>Menus of the nib this view is the root of (shown and clicked with the view).</summary>
        internal List<NSMenu> Menus { get; } = new();

        public CGRect Frame { get; set; }

        /// <summary>
        /// Bounds is always the frame's size at origin 0,0 in this stub; AppKit lets bounds be set
        /// apart from the frame.
        /// </summary>
        public CGRect Bounds => new(0, 0, Frame.Width, Frame.Height);

        public bool Hidden { get; set; }

        public NSView[] Subviews => _subviews.ToArray();

        public NSWindow Window
        {
            get
            {
                var view = this;
                while (view.Superview != null)
                    view = view.Superview;
                return view.HostWindow;
            }
        }

        public bool WantsLayer { get; set; }

        public CALayer Layer => _layer ??= new CALayer();

        public bool AutoresizesSubviews { get; set; } = true;

        public NSViewResizingMask AutoresizingMask { get; set; }

        public string Identifier { get; set; }

        public NSView NextKeyView { get; set; }

        public nfloat AlphaValue { get; set; } = 1;

        public NSLayoutXAxisAnchor LeadingAnchor { get; } = new();

        internal bool IsOnScreen => Window?.IsOnScreen == true;

        public virtual bool AcceptsFirstMouse(NSEvent theEvent) => false;

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            _subviews.Add(aView);
            aView.Superview = this;
            if (IsOnScreen)
                aView.Appear();
        }

        public void RemoveFromSuperview()
        {
            if (Superview == null)
                return;
            if (IsOnScreen)
                Disappear();
            Superview._subviews.Remove(this);
            Superview = null;
        }

        /// <summary>This view and all below it, in drawing order.</summary>
        internal IEnumerable<NSView> Tree() => _subviews.ToArray().SelectMany(v => v.Tree()).Prepend(this);

        internal void Appear()
        {
            var controllers = Tree().Select(v => v.Controller).Where(c => c != null).ToList();
            controllers.ForEach(c => c.WillAppear());
            controllers.ForEach(c => c.DidAppear());
        }

        internal void Disappear() => Tree().Select(v => v.Controller).Where(c => c != null).ToList().ForEach(c => c.WillDisappear());

        /// <summary>The frame in window coordinates.</summary>
        internal CGRect WindowFrame
        {
            get
            {
                var frame = Frame;
                for (var view = Superview; view != null; view = view.Superview)
                    frame = new CGRect(frame.X + view.Frame.X, frame.Y + view.Frame.Y, frame.Width, frame.Height);
                return frame;
            }
        }
    }

    public class NSEvent : NSObject
    {
        private static readonly List<Monitor> _monitors = new();

        internal NSEvent(NSWindow window) => Window = window;

        public NSWindow Window { get; }

        /// <summary>The text window server has no modifier keys.</summary>
        public NSEventModifierMask ModifierFlags => 0;

        internal bool PassedOn { get; set; }

        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler) =>
            Add(new Monitor(mask, handler));

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler) =>
            Add(new Monitor(mask, handler));

        public static void RemoveMonitor(NSObject eventMonitor)
        {
            lock (_monitors)
                _monitors.Remove(eventMonitor as Monitor);
        }

        internal static void RemoveAllMonitors()
        {
            lock (_monitors)
                _monitors.Clear();
        }

        /// <summary>A left mouse-down in this application: null when a local monitor took it.</summary>
        internal static NSEvent DispatchLocal(NSEvent theEvent)
        {
            foreach (var monitor in Monitors().Where(m => m.Handler is LocalEventHandler))
            {
                theEvent = ((LocalEventHandler)monitor.Handler)(theEvent);
                if (theEvent == null)
                    break;
            }

            return theEvent;
        }

        /// <summary>A left mouse-down in another application.</summary>
        internal static void DispatchGlobal()
        {
            foreach (var monitor in Monitors().Where(m => m.Handler is GlobalEventHandler))
                ((GlobalEventHandler)monitor.Handler)(new NSEvent(null));
        }

        private static NSObject Add(Monitor monitor)
        {
            lock (_monitors)
                _monitors.Add(monitor);
            return monitor;
        }

        private static List<Monitor> Monitors()
        {
            lock (_monitors)
                return _monitors.Where(m => m.Mask.HasFlag(NSEventMask.LeftMouseDown)).ToList();
        }

        private sealed class Monitor : NSObject
        {
            public Monitor(NSEventMask mask, Delegate handler)
            {
                Mask = mask;
                Handler = handler;
            }

            public NSEventMask Mask { get; }

            public Delegate Handler { get; }
        }
    }

    public class NSBox : NSView
    {
    }

    public class NSScrollView : NSView
    {
        private NSView _documentView;

        public NSScrollView()
        {
        }

        public NSScrollView(CGRect frameRect) : base(frameRect)
        {
        }

        /// <summary>
        /// This stub adds the document view straight to the scroll view; AppKit puts it inside the
        /// scroll view's clip view.
        /// </summary>
        public NSView DocumentView
        {
            get => _documentView;
            set
            {
                _documentView?.RemoveFromSuperview();
                _documentView = value;
                if (value != null)
                    AddSubview(value);
            }
        }
    }

    public class NSStackView : NSView
    {
        public NSStackView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSEdgeInsets EdgeInsets { get; set; }

        public NSUserInterfaceLayoutOrientation Orientation { get; set; }

        /// <summary>
        /// Gravity is ignored in this stub; AppKit places the view in that gravity's area.
        /// </summary>
        public void AddView(NSView view, NSStackViewGravity gravity) => AddSubview(view);
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator()
        {
        }

        public NSProgressIndicator(CGRect frameRect) : base(frameRect)
        {
        }

        internal bool Animating { get; private set; }

        public bool Indeterminate { get; set; }

        public NSProgressIndicatorStyle Style { get; set; }

        public void StartAnimation(NSObject sender) => Animating = true;

        public void StopAnimation(NSObject sender) => Animating = false;
    }
}
