/*
 * Drives a popover that hangs from a status-bar button, using static state that Initialize sets
 * once. Initialize must run before any click is handled, and it throws if run twice. A local
 * monitor sees mouse-downs inside the app: a click in the button's window without Command toggles
 * the popover and is swallowed. While the popover is open a global monitor runs, so a click in any
 * other app closes it. The controller also gets ClosePopupWindow as its close callback.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac
{
    class MainMenuPopupService
    {
        static NSPopover _popover;
        static GlobalEventMonitor _globalMouseDownEventHandler;
        static NSStatusBarButton _menuButton;

        public static void Initialize(NSStatusBarButton statusButton, MainMenuPopupController popupController)
        {
            if (_menuButton != null)
                throw new Exception("MainMenuPopupService already initialized");

            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown, OnApplicationMouseButtonDown);
            _globalMouseDownEventHandler = new GlobalEventMonitor(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown, OnGlobalMouseButtonDown);

            popupController.Initialize(ClosePopupWindow);

            _popover = new NSPopover();
            _popover.ContentViewController = popupController;

            _menuButton = statusButton;
        }

        static void ClosePopupWindow(NSObject sender)
        {
            // The button's highlight tracks whether the popover is open. Closing is skipped when
            // the popover is already closed, but the global monitor is stopped either way.
            if (_menuButton.Highlighted)
            {
                ClosePopup(sender);
                _menuButton.Highlighted = false;
            }

            _globalMouseDownEventHandler.Stop();
        }
        
        static void OnGlobalMouseButtonDown(NSEvent evt)
        {
            ClosePopupWindow(evt);
        }

        static NSEvent OnApplicationMouseButtonDown(NSEvent evt)
        {
            if (evt.Window == _menuButton.Window && !evt.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
            {
                TogglePopover(_menuButton);
                // Returning null consumes the click so the button's window does not also process
                // it. Other events pass through unchanged.
                return null;
            }
            return evt;
        }

        [Export ("togglePopover:")]
        static void TogglePopover(NSObject sender)
        {
            if (_menuButton.Highlighted)
            {
                ClosePopup(sender);
                _menuButton.Highlighted = false;
                _globalMouseDownEventHandler.Stop();
            }
            else
            {
                OpenPopup();
                _menuButton.Highlighted = true;
                _globalMouseDownEventHandler.Start();
            }
        }

        static void OpenPopup()
        {
            _popover.Show(_menuButton.Bounds, _menuButton, NSRectEdge.MinYEdge);
        }

        static void ClosePopup(NSObject sender)
        {
            if (_popover != null)
                _popover.PerformClose(sender);
        }
    }
}
