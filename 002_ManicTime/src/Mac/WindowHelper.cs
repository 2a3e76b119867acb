/*
 * Shows windows in front of other apps, along with modal alerts and sheet-style confirmation
 * boxes. OpenTopWindowInOrder keeps one window visible at a time through the static last
 * controller. Each new window waits for the window queued before it to close, so the windows form
 * a chain.
 */
using System;
using AppKit;
using Oblatix.ManicTime.Shared.Helpers;
using Foundation;

namespace ManicTime.Mac
{
    public class WindowHelper
    {
        static NSWindowController _lastController;

        public static void OpenTopWindowInOrder(NSWindowController controller, NSObject sender = null)
        {
            // With nothing queued, the window opens now. Otherwise it opens when the last queued
            // window closes, so with A open, B waits on A and C waits on B.
            if (_lastController == null)
            {
                OpenTopWindow(controller, sender);

                controller.Window.WillClose += (_, _) =>
                {
                    // Clears the slot only if no newer window has been queued after this one.
                    if (_lastController == controller)
                        _lastController = null;
                };
            }
            else
            {
                _lastController.Window.WillClose += (_, _) =>
                {
                    OpenTopWindow(controller);
                    controller.Window.WillClose += (_, _) =>
                    {
                        if (_lastController == controller)
                            _lastController = null;
                    };

                };
            }

            _lastController = controller;
        }

        public static void OpenTopWindow(NSWindowController controller, NSObject sender = null)
        {
            // The floating level plus app activation brings the window above other apps' windows
            // before it is centered.
            controller.Window.Level = NSWindowLevel.Floating;
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            controller.Window.MakeKeyAndOrderFront(sender ?? NSObject.FromObject(NSApplication.SharedApplication));
            controller.Window.OrderFrontRegardless();
            controller.Window.Center();
        }

        public static void ShowMessageBox(string title, string message)
        {
            var alert = new NSAlert() { MessageText = title, InformativeText = message };
            alert.RunModal();
        }

        public static void ShowConfirmBox(NSWindow ownerWindow, string title, string message, Action onOk)
        {
            ShowConfirmBox(ownerWindow, title, message, result =>
            {
                if (result == 0) onOk();
            }, "Ok", "Cancel");
        }

        public static void ShowConfirmBox(NSWindow ownerWindow, string title, string message, Action<int> onResult,
            params string[] buttons)
        {
            var alert = new NSAlert() {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = message,
                MessageText = title,
            };
            buttons.Each(button => alert.AddButton(button));
            alert.BeginSheetForResponse(ownerWindow, (result) =>
            {
                // AppKit numbers the first added button 1000, so subtracting 1000 gives a
                // zero-based index. The two-button overload treats 0, the "Ok" button, as
                // confirmation.
                onResult((int)result - 1000);
            });
        }
    }
}
