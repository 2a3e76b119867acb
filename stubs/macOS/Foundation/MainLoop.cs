// Stand-in for the main run loop of a macOS application: the single-thread SynchronizationContext that
// NSApplication.Main installs, the loop over posted work and the window server's input lines, and the
// nested loops of modal alerts, panels and sheets.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Foundation
{
    internal sealed class MainLoop : SynchronizationContext
    {
        private static MainLoop _current;
        private readonly BlockingCollection<WorkItem> _queue = new();
        private readonly ManualResetEventSlim _idle = new();
        private readonly ManualResetEventSlim _stoppedEvent = new();
        private readonly Thread _thread = Thread.CurrentThread;

        private MainLoop()
        {
        }

        internal bool IsStopped => _stoppedEvent.IsSet;

        /// <summary>Installs a new loop on the calling thread, which becomes the main thread.</summary>
        internal static MainLoop Install()
        {
            var loop = new MainLoop();
            _current = loop;
            SetSynchronizationContext(loop);
            return loop;
        }

        internal static void Invoke(Action action)
        {
            var loop = _current;
            if (loop == null || loop.IsStopped || Thread.CurrentThread == loop._thread)
                action();
            else
                loop.Send(_ => action(), null);
        }

        internal static void BeginInvoke(Action action)
        {
            var loop = _current;
            if (loop == null || loop.IsStopped)
                action();
            else
                loop.Post(_ => action(), null);
        }

        /// <summary>
        /// Runs posted work and input on the main thread until <paramref name="done"/> holds (a modal answer)
        /// or the application terminates. False when there is no running loop to wait in.
        /// </summary>
        internal static bool RunNested(Func<bool> done)
        {
            var loop = _current;
            if (loop == null || loop.IsStopped || Thread.CurrentThread != loop._thread)
                return false;
            loop.Run(done);
            return done();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!IsStopped)
                _queue.Add(new WorkItem(() => d(state)));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsStopped || Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }

            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            var item = new WorkItem(() =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    done.Set();
                }
            });
            _queue.Add(item);
            // After Terminate nothing runs the queue any more: the caller runs its work itself.
            if (WaitHandle.WaitAny(new[] { done.WaitHandle, _stoppedEvent.WaitHandle }) == 1 && !item.TryRun())
                done.Wait();
            error?.Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Ends the main loop and its nested loops (NSApplication.Terminate).</summary>
        internal static void Stop() => _current?.Halt();

        private void Halt()
        {
            _stoppedEvent.Set();
            _idle.Set();
            _queue.Add(new WorkItem(() => { }));
        }

        internal void Run(Func<bool> done)
        {
            while (!IsStopped && !done())
            {
                if (!_queue.TryTake(out var item))
                {
                    _idle.Set();
                    item = _queue.Take();
                }

                _idle.Reset();
                try
                {
                    item.TryRun();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[main thread] {e}");
                }
            }
        }

        /// <summary>
        /// Reads input lines on a background thread and runs each on the main thread; the next line is read
        /// once the main thread is idle again (or waits in a modal loop).
        /// </summary>
        internal void ReadInput(TextReader input, Action<string> execute)
        {
            var thread = new Thread(() =>
            {
                while (input.ReadLine() is { } line && !IsStopped)
                {
                    using var started = new ManualResetEventSlim();
                    Post(_ =>
                    {
                        started.Set();
                        execute(line);
                    }, null);
                    WaitHandle.WaitAny(new[] { started.WaitHandle, _stoppedEvent.WaitHandle });
                    _idle.Wait();
                }
            }) { IsBackground = true, Name = "window server input" };
            thread.Start();
        }

        private sealed class WorkItem
        {
            private readonly Action _action;
            private int _started;

            public WorkItem(Action action) => _action = action;

            public bool TryRun()
            {
                if (Interlocked.Exchange(ref _started, 1) == 1)
                    return false;
                _action();
                return true;
            }
        }
    }
}
