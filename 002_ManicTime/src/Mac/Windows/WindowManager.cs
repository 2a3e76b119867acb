using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Mac.Windows
{
    /// <summary>
    /// Keeps at most one open controller per window type and makes a new one from its factory once
    /// the earlier window has closed.
    /// </summary>
    public class WindowManager
    {
        private readonly Dictionary<Type, Func<NSWindowController>> _controllerFactories;
        private readonly Dictionary<Type, NSWindowController> _controllers = new();
        public WindowManager(IEnumerable<Func<NSWindowController>> controllerFactories)
        {
            // The key is the factory's first generic type argument: ShellModule registers each
            // factory as a Func of its controller's type (a Func<NSWindowController> by
            // covariance), so each controller type has its own key.
            _controllerFactories = controllerFactories.ToDictionary(f => f.GetType().GenericTypeArguments.First(), f => f);
        }

        public void Show<T>(NSObject sender)
        {
            Type type = typeof(T);
            if (_controllers.TryGetValue(type, out var controller) is false)
            {
                if (_controllerFactories.TryGetValue(type, out var controllerFactory) is false)
                {
                    throw new InvalidOperationException($"Controller factory for type {type} not found");
                }
                controller = controllerFactory();
                _controllers.Add(type, controller);
                // When the window closes, its controller is disposed and removed from the cache,
                // so the next Show creates a fresh one.
                controller.Window.WillClose += (s, e) =>
                {
                    controller.Dispose();
                    _controllers.Remove(type);
                };
            }

            // The app is brought to the front so the window does not open behind other
            // applications.
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            controller.ShowWindow(sender);
        }
    }
}
