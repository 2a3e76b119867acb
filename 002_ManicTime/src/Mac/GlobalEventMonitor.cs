/*
 * Wraps an AppKit global event monitor for one event mask and handler. Start registers it, so the
 * handler sees matching events sent to other applications. Stop removes it and clears the handle,
 * so further Stop calls do nothing.
 */
using Foundation;
using AppKit;

namespace ManicTime.Mac
{
    public class GlobalEventMonitor
    {
        NSObject _monitor;
        NSEventMask _mask;
        GlobalEventHandler _handler;

        public GlobalEventMonitor(NSEventMask mask, GlobalEventHandler handler)
        {
            _mask = mask;
            _handler = handler;
        }

        public void Start()
        {
            _monitor = NSEvent.AddGlobalMonitorForEventsMatchingMask(_mask, _handler);
        }

        public void Stop()
        {
            if (_monitor != null)
            {
                NSEvent.RemoveMonitor(_monitor);
                _monitor = null;
            }
        }
    }
}
