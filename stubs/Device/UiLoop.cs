// The phone's UI thread: one loop that runs what the app dispatches, its timers, and the
// continuations of awaits started on it. It knows when the app is idle: nothing queued, no timer
// running, no HTTP request under way and no task it started from the UI thread unfinished.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using Microsoft.Maui.Dispatching;

namespace Device;

class UiLoop : IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    int _busy;
    int _timers;
    static int _requests;
    readonly TaskEvents _tasks;
    public Action AfterWork;
    public Action<Exception> OnError;

    static UiLoop()
    {
        // Counts outgoing HTTP requests, so idle waits for answers from the server too.
        DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name != "HttpHandlerDiagnosticListener") return;
            listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _requests);
            }), (name, _, _) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }));
    }

    public UiLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _tasks = new TaskEvents(_thread);
        _thread.Start();
    }

    void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception ex) { OnError?.Invoke(ex); }
            try { AfterWork?.Invoke(); } catch (Exception ex) { OnError?.Invoke(ex); }
            finally { Interlocked.Decrement(ref _busy); }
        }
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref _busy);
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _timers);
        Task.Delay(delay).ContinueWith(_ => { Dispatch(action); Interlocked.Decrement(ref _timers); });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>Runs the function on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() => { try { done.SetResult(func()); } catch (Exception ex) { done.SetException(ex); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    bool Busy => Volatile.Read(ref _busy) > 0 || Volatile.Read(ref _timers) > 0 || Volatile.Read(ref _requests) > 0
        || _tasks.Unfinished > 0;

    /// <summary>Waits until the app has been idle for a short while, or the time is up.</summary>
    public bool WaitIdle(TimeSpan max)
    {
        var watch = Stopwatch.StartNew();
        var quiet = Stopwatch.StartNew();
        while (watch.Elapsed < max)
        {
            if (Busy) quiet.Restart();
            else if (quiet.ElapsedMilliseconds > 250) return true;
            Thread.Sleep(10);
        }
        return false;
    }

    class Context : SynchronizationContext
    {
        readonly UiLoop _loop;
        public Context(UiLoop loop) { _loop = loop; }
        public override void Post(SendOrPostCallback d, object state) => _loop.Dispatch(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        // An async void method of the app (an event handler, a start-up step) counts as work until it ends.
        public override void OperationStarted() => Interlocked.Increment(ref _loop._busy);
        public override void OperationCompleted() => Interlocked.Decrement(ref _loop._busy);
    }

    class Timer : IDispatcherTimer
    {
        readonly UiLoop _loop;
        CancellationTokenSource _run;
        public Timer(UiLoop loop) { _loop = loop; }
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _run != null;
        public event EventHandler Tick;

        public void Start()
        {
            if (_run != null) return;
            var run = _run = new CancellationTokenSource();
            Interlocked.Increment(ref _loop._timers);
            _ = Loop(run);
        }

        async Task Loop(CancellationTokenSource run)
        {
            try
            {
                do
                {
                    await Task.Delay(Interval, run.Token).ConfigureAwait(false);
                    var fired = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    _loop.Dispatch(() => { try { if (!run.IsCancellationRequested) Tick?.Invoke(this, EventArgs.Empty); } finally { fired.SetResult(); } });
                    await fired.Task.ConfigureAwait(false);
                } while (IsRepeating && !run.IsCancellationRequested);
            }
            catch (TaskCanceledException) { }
            finally
            {
                Interlocked.Decrement(ref _loop._timers);
                if (_run == run) _run = null;
            }
        }

        public void Stop()
        {
            _run?.Cancel();
            _run = null;
        }
    }

    /// <summary>Counts the tasks started from the UI thread that have not finished, such as the
    /// database calls the app awaits; a long-running task (a worker thread of its own) is left out.</summary>
    class TaskEvents : EventListener
    {
        readonly ConcurrentDictionary<int, bool> _unfinished = new();
        readonly Thread _ui;
        public TaskEvents(Thread ui) { _ui = ui; }
        public int Unfinished => _unfinished.Count;

        protected override void OnEventSourceCreated(EventSource source)
        {
            // Keywords TaskTransfer, Tasks and TaskStops: TaskScheduled (7) and TaskCompleted (9).
            if (source.Name == "System.Threading.Tasks.TplEventSource") EnableEvents(source, EventLevel.Informational, (EventKeywords)0x43);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventId == 7 && Thread.CurrentThread == _ui && ((int)e.Payload[4] & (int)TaskCreationOptions.LongRunning) == 0)
                _unfinished[(int)e.Payload[2]] = true;
            else if (e.EventId == 9) _unfinished.TryRemove((int)e.Payload[2], out _);
        }
    }

    class Observer<T> : IObserver<T>
    {
        readonly Action<T> _next;
        public Observer(Action<T> next) { _next = next; }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
        public void OnNext(T value) => _next(value);
    }
}
